/*
 * A StringWriter whose Encoding property reports the encoding passed to the constructor instead of
 * its own. With the parameterless constructor, Encoding returns null.
 */
using System.IO;
using System.Text;

namespace TorteFen
{
    public sealed class StringWriterWithEncoding : StringWriter
    {
        private readonly Encoding encoding;

        public StringWriterWithEncoding()
        {
        }

        public StringWriterWithEncoding(Encoding encoding)
        {
            this.encoding = encoding;
        }

        public override Encoding Encoding
        {
            get { return encoding; }
        }
    }
}
