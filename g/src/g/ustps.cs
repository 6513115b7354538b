using System;
using System.IO;
using System.Net.Sockets;
using System.Reflection;

namespace g
{
    /// <summary>
    /// The service protocol over one connection. Each request starts with a byte: 0x01 calls the
    /// public method string Name(string) (name as x1, argument as x4) after OnPreStringMethod and
    /// answers 0x00 + x4 result; 0x02 hands the stream to OnDirectMethod, whose false closes the
    /// connection. A failure is answered 0xFF + int32 1 + x4 message. End of stream closes.
    /// </summary>
    public abstract class ustps : tcps
    {
        protected Stream Reader { get; private set; }
        protected Stream Writer { get; private set; }

        protected virtual void OnPreStringMethod(string method)
        {
        }

        protected virtual bool OnDirectMethod()
        {
            return false;
        }

        protected override void Serve()
        {
            var stream = Client.GetStream();
            Reader = new BufferedStream(stream);
            // Unbuffered: a direct method may wait for the client's next byte after its answer.
            Writer = stream;
            int request;
            var open = true;
            while (open && (request = Reader.ReadByte()) != -1)
            {
                try
                {
                    if (request == 0x01)
                        CallStringMethod(xapi.read_string_x1(Reader), xapi.read_string_x4(Reader));
                    else if (request == 0x02)
                        open = OnDirectMethod();
                    else
                        throw new InvalidDataException("unknown request " + request);
                }
                catch (Exception e)
                {
                    // The connection's own end or failure closes it; a method's failure, whatever its type, is answered.
                    if (e is TargetInvocationException) e = e.InnerException;
                    else if (e is EndOfStreamException || e.InnerException is SocketException) throw;
                    xerr.save_exception(e);
                    Writer.WriteByte(0xFF);
                    xapi.write(Writer, 1);
                    xapi.write_string_x4(Writer, e.Message);
                }
                Writer.Flush();
            }
        }

        void CallStringMethod(string name, string argument)
        {
            OnPreStringMethod(name);
            var method = GetType().GetMethod(name, BindingFlags.Public | BindingFlags.Instance, null, new[] { typeof(string) }, null);
            if (method == null || method.ReturnType != typeof(string)) throw new MissingMethodException(GetType().Name, name);
            var result = (string)method.Invoke(this, new object[] { argument });
            Writer.WriteByte(0x00);
            xapi.write_string_x4(Writer, result);
        }
    }
}
