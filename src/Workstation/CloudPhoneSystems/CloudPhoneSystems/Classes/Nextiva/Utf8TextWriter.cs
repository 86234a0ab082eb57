/*
 * A StringWriter that reports UTF-8, so an XmlWriter over it declares utf-8 instead of utf-16.
 */
using System.Text;
using System.IO;

namespace CloudPhoneSystems.Classes.Nextiva
{
    public class Utf8TextWriter : StringWriter
    {
        public override Encoding Encoding
        {
            get
            {
                return Encoding.UTF8;
            }
        }
    }
}
