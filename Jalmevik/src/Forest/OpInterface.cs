/*
 * Six callbacks, each taking one untyped object that implementers must cast, and none returns a
 * value.
 */
using System.Net.Sockets;


namespace Jalmevik.Forest{
	public interface OpInterface{
		void CreateRightMenu(object objs);
		void DataWindowOnItemChanged(object objs);
		void QuickFindRow(object objs);
		void SetNextControl(object objs);
		void ue_Enter(object objs);
		void ue_HotKey(object objs);
    }
}
