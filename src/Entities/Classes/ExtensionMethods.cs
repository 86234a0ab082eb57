/*
 * String and XML helpers. RemovePhoneFormatting keeps only the digits, so "(555) 123-4567" becomes
 * "5551234567". GetChildByName returns the first direct child with that local name, or null.
 */
using System.Linq;
using System.Xml;

namespace Entities.Classes
{
    public static class ExtensionMethods
    {
        public static string RemovePhoneFormatting(this string phoneNumber)
        {
            return new string(phoneNumber.Where(char.IsDigit).ToArray());
        }

        public static XmlNode GetChildByName(this XmlNode node, string name)
        {
            return node.ChildNodes.Cast<XmlNode>().FirstOrDefault(c => c.LocalName == name);
        }
    }
}
