/*
 * Enum extensions that read the text of a StringValue attribute placed on an enum member.
 * GetString returns null when the member has no such attribute, and GetStringToLower lowercases
 * that text.
 */
namespace Norvirex.AppDevKit.Query2.ETC.EnumExtension
{
    using System;
    using System.Text;

    public static class EnumExtensions
    {
        public static string GetString(this Enum value)
        {
            string output = null;
            var type = value.GetType();

            // The attribute is looked up on the field named by the member, without searching
            // inherited attributes. Only the first StringValue found is used.
            var attributes = type.GetField(value.ToString()).GetCustomAttributes(typeof(StringValue), false) as StringValue[];
            if (attributes.Length > 0)
                output = attributes[0].Value;
            //If we have no value for this field
            //Return as usual
            return output;
        }

        public static string GetStringToLower(this Enum value)
        {
            var str = value.GetString();
            // A null from GetString stays null through the null-conditional operator. ToLower uses
            // the current culture.
            return str?.ToLower();
        }
    }
    public class StringValue : Attribute
    {
        private string _value;
        public StringValue(string value)
        {
            _value = value;
        }
        public string Value
        {
            get { return _value; }
        }
    }
}
