/*
 * Builds and extracts zip archives with Ionic.Zip. The path-based Compress overloads turn a single
 * file, or a ';'-separated list of files, folders and wildcard patterns, into a file list. They
 * pass that list to the list-based overload, which replaces any existing archive, stores each file
 * under its folder relative to a shared root and returns the number added. Decompress extracts
 * every entry, overwriting existing files.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using Ionic.Zip;

namespace Jalmevik.Forest{
	public class Zip{
		public static int Compress(string sourcename, string archivename){
			return Compress(sourcename,archivename,"");
		}
		public static int Compress(string sourcename, string archivename,string password){
			return Compress(sourcename,archivename,password,"",SearchOption.AllDirectories);
		}
		/// <summary>
		/// sourcename is first tried as one existing file; only if that fails is it split on ';'
		/// and each part resolved separately.
		/// </summary>
		public static int Compress(string sourcename, string archivename,string password,string zipOption,SearchOption ao = SearchOption.AllDirectories){
			List<string> FileList = new List<string>();
			string sFill = "*.*";
			string sPath = string.Empty;

			// 传入单个文件名
			if(File.Exists(sourcename)){
				FileList.Add(sourcename);
			}else{
				string[] arr_str = sourcename.Split(new char[1]{';'});
				foreach(string one_str in arr_str){
					// Empty parts, as left by a trailing or doubled ';', are skipped.
					if(one_str == string.Empty) continue;
					if(File.Exists(one_str)){
						FileList.Add(one_str);
					}else{
						// A dot after the first character, other than in an existing directory's
						// name, is read as a pattern such as "dir\*.txt". The text after the last
						// '\' or '/' becomes the filter, falling back to "*.*" when it has no dot.
						if(one_str.IndexOf(".") > 0 && !Directory.Exists(one_str)){
							int ii = one_str.LastIndexOfAny(new char[2]{'\\','/'});
							if(ii > 0 && ii < one_str.Length){
								sFill = one_str.Substring(ii+1);
								if(sFill.IndexOf('.') < 0) sFill = "*.*";
							}
							// Without a separator there is no folder, and nothing is listed.
							sPath = one_str.Substring(0,Math.Max(ii,0));
						}else{
							sPath = one_str;
							sFill = "*.*";
						}
						List<string> dirlist = base_function.GetDirectoryFileList(sPath,sFill,ao);
						// Only listed entries that exist as files are kept.
						foreach(string v in dirlist){
							if(File.Exists(v)) FileList.Add(v);
						}
					}
				}
			}
			return Compress(FileList,archivename,password, zipOption);
		}
		public static int Compress(List<string> FileList, string archivename){
			return Compress(FileList,archivename,"");
		}
		public static int Compress(List<string> FileList, string archivename, string password){
			return Compress(FileList,archivename,password,"");
		}
		/// <summary>
		/// With as_option "fullpath" the root is the archive's own folder; otherwise it is the
		/// first file's folder. For example, with root C:\a and a file in C:\a\b, the stored folder
		/// is "\b".
		/// </summary>
		public static int Compress(List<string> FileList, string archivename, string password, string as_option){
			int returnNumber = 0;
			string firstPath = string.Empty;
			string savePath = string.Empty;

			// Deleting first means the archive holds only this call's files rather than adding to
			// an old one.
			if(File.Exists(archivename)) File.Delete(archivename); //如果存在就删除.
			// Entry names use Encoding.Default, the system code page, and Decompress opens with
			// the same encoding.
			using(ZipFile zipfile = new ZipFile(archivename,System.Text.Encoding.Default)){
				// An empty password leaves Password unset, so entries are added without one.
				if(password != string.Empty) zipfile.Password = password;
				if(as_option == "fullpath") firstPath = base_function.GetFileInfo(archivename).path;

				foreach(string file in FileList){
					zgFile zf = base_function.GetFileInfo(file);
					if(firstPath == string.Empty) firstPath = zf.path;
					// A file outside firstPath keeps its whole folder.
					savePath = zf.path.StartsWith(firstPath) ? zf.path.Substring(firstPath.Length) : zf.path;
					zipfile.AddFile(file, savePath);
					// The return value counts files added, so an empty list returns 0.
					returnNumber += 1;
				}
				zipfile.Save();
			}
			return returnNumber;
		}
		public static int Decompress(string archivename,string targetpath){
			return Decompress(archivename,targetpath,"");
		}
		public static int Decompress(string archivename,string targetpath,string password){
			using (ZipFile zip = new ZipFile(archivename,System.Text.Encoding.Default)){
				zip.Password = password;
				zip.ExtractAll(targetpath,ExtractExistingFileAction.OverwriteSilently);
			}
			// Always returns 0, not the number of entries extracted.
			return 0;
		}
	}
}
