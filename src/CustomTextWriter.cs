/*
 * Copies text output to several TextWriter targets, so one writer handed to the rest of the
 * program reaches both the console and a log file. Every overridden Write, WriteLine, Flush and
 * Close walks the Writers array in order and forwards the same call with the same arguments to
 * each target. The only state is that array, and the first target also supplies the reported
 * Encoding. If a target throws, the loop stops there, so targets later in the array miss that
 * call.
 */
using System;
using System.IO;
using System.Text;

namespace AlneDex.Database.Marketplace.Migration.LotName.Updater
{
    public class CustomTextWriter : TextWriter
    {
        /// <summary>
        /// Set only by the constructor, which keeps the caller's array itself, so replacing an
        /// element of that array later changes where output goes.
        /// </summary>
        public TextWriter[] Writers { get; private set; }

        public CustomTextWriter(TextWriter[] writers)
        {
            // An empty array throws a plain Exception, and a null array fails earlier, at the
            // Length access. Elements are not checked, so a null element only fails at the first
            // call that reaches it.
            if (writers.Length < 1)
            {
                throw new Exception("Invalid TextWriter Array: Length must be greater or equal than 1");
            }
            Writers = writers;
        }

        /// <summary>
        /// Reports only the first target's encoding; targets after it may encode differently.
        /// </summary>
        public override Encoding Encoding
        {
            get
            {
                return Writers[0].Encoding;
            }
        }

        /// <summary>
        /// Closes every target in order, including a shared writer such as Console.Out if one was
        /// passed in.
        /// </summary>
        public override void Close()
        {
            foreach (var item in Writers)
            {
                item.Close();
            }
        }

        /// <summary>
        /// Flushes targets in array order, so text buffered by a file target reaches disk only
        /// after this call or after a close.
        /// </summary>
        public override void Flush()
        {
            foreach (var item in Writers)
            {
                item.Flush();
            }
        }

        /// <summary>
        /// Each target receives the same array instance, so its contents must not change while the
        /// loop runs.
        /// </summary>
        public override void Write(char[] buffer)
        {
            foreach (var item in Writers)
            {
                item.Write(buffer);
            }
        }

        /// <summary>
        /// The index and count are passed through unchecked, so each target applies its own range
        /// check; with a count past the end, the first target throws and the rest are skipped.
        /// </summary>
        public override void Write(char[] buffer, int index, int count)
        {
            foreach (var item in Writers)
            {
                item.Write(buffer, index, count);
            }
        }

        public override void Write(ulong value)
        {
            foreach (var item in Writers)
            {
                item.Write(value);
            }
        }

        public override void Write(bool value)
        {
            foreach (var item in Writers)
            {
                item.Write(value);
            }
        }

        public override void Write(char value)
        {
            foreach (var item in Writers)
            {
                item.Write(value);
            }
        }

        public override void Write(uint value)
        {
            foreach (var item in Writers)
            {
                item.Write(value);
            }
        }

        public override void Write(decimal value)
        {
            foreach (var item in Writers)
            {
                item.Write(value);
            }

        }

        public override void Write(string value)
        {
            foreach (var item in Writers)
            {
                item.Write(value);
            }
        }

        public override void Write(double value)
        {
            foreach (var item in Writers)
            {
                item.Write(value);
            }
        }

        public override void Write(float value)
        {
            foreach (var item in Writers)
            {
                item.Write(value);
            }
        }

        public override void Write(int value)
        {
            foreach (var item in Writers)
            {
                item.Write(value);
            }
        }

        public override void Write(long value)
        {
            foreach (var item in Writers)
            {
                item.Write(value);
            }
        }

        /// <summary>
        /// Each target turns the object into text itself, so ToString runs once per target: twice
        /// with the console and one file.
        /// </summary>
        public override void Write(object value)
        {
            foreach (var item in Writers)
            {
                item.Write(value);
            }
        }

        /// <summary>
        /// Each target formats separately, using its own format provider, so with two targets the
        /// format string is parsed twice and each argument formatted twice.
        /// </summary>
        public override void Write(string format, params object[] arg)
        {
            foreach (var item in Writers)
            {
                item.Write(format, arg);
            }
        }

        public override void Write(string format, object arg0)
        {
            foreach (var item in Writers)
            {
                item.Write(format, arg0);
            }
        }

        public override void Write(string format, object arg0, object arg1)
        {
            foreach (var item in Writers)
            {
                item.Write(format, arg0, arg1);
            }
        }

        public override void Write(string format, object arg0, object arg1, object arg2)
        {
            foreach (var item in Writers)
            {
                item.Write(format, arg0, arg1, arg2);
            }
        }

        /// <summary>
        /// Each WriteLine overload ends the text with the target's own NewLine string, so targets
        /// may end lines differently.
        /// </summary>
        public override void WriteLine(char[] buffer)
        {
            foreach (var item in Writers)
            {
                item.WriteLine(buffer);
            }
        }

        public override void WriteLine(char[] buffer, int index, int count)
        {
            foreach (var item in Writers)
            {
                item.WriteLine(buffer, index, count);
            }
        }

        public override void WriteLine(ulong value)
        {
            foreach (var item in Writers)
            {
                item.WriteLine(value);
            }
        }

        public override void WriteLine(bool value)
        {
            foreach (var item in Writers)
            {
                item.WriteLine(value);
            }
        }

        public override void WriteLine(char value)
        {
            foreach (var item in Writers)
            {
                item.WriteLine(value);
            }
        }

        public override void WriteLine(uint value)
        {
            foreach (var item in Writers)
            {
                item.WriteLine(value);
            }
        }

        public override void WriteLine(decimal value)
        {
            foreach (var item in Writers)
            {
                item.WriteLine(value);
            }
        }

        public override void WriteLine(string value)
        {
            foreach (var item in Writers)
            {
                item.WriteLine(value);
            }
        }

        public override void WriteLine()
        {
            foreach (var item in Writers)
            {
                item.WriteLine();
            }
        }

        public override void WriteLine(double value)
        {
            foreach (var item in Writers)
            {
                item.WriteLine(value);
            }
        }

        public override void WriteLine(float value)
        {
            foreach (var item in Writers)
            {
                item.WriteLine(value);
            }
        }

        public override void WriteLine(int value)
        {
            foreach (var item in Writers)
            {
                item.WriteLine(value);
            }
        }

        public override void WriteLine(long value)
        {
            foreach (var item in Writers)
            {
                item.WriteLine(value);
            }
        }

        public override void WriteLine(object value)
        {
            foreach (var item in Writers)
            {
                item.WriteLine(value);
            }
        }

        /// <summary>
        /// The params array is forwarded as one array, not expanded again, so each target sees the
        /// arguments exactly as the caller passed them.
        /// </summary>
        public override void WriteLine(string format, params object[] arg)
        {
            foreach (var item in Writers)
            {
                item.WriteLine(format, arg);
            }
        }

        public override void WriteLine(string format, object arg0)
        {
            foreach (var item in Writers)
            {
                item.WriteLine(format, arg0);
            }
        }

        public override void WriteLine(string format, object arg0, object arg1)
        {
            foreach (var item in Writers)
            {
                item.WriteLine(format, arg0, arg1);
            }
        }

        /// <summary>
        /// Every WriteLine form here mirrors the matching Write form, with the same per-target loop
        /// and order.
        /// </summary>
        public override void WriteLine(string format, object arg0, object arg1, object arg2)
        {
            foreach (var item in Writers)
            {
                item.WriteLine(format, arg0, arg1, arg2);
            }
        }
    }
}
