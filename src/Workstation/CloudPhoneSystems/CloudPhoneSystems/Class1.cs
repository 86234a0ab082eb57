/*
 * Defines an empty public class whose only member is a parameterless constructor.
 */
using System.Windows.Forms;

namespace CloudPhoneSystems
{
    public class Class1
    {
        public Class1()
        {
        }
    }
}
