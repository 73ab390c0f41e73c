/*
 * Reads values by key from an object that must convert to a two-dimensional object array, whose
 * rows hold a key string in column 0 and its value in column 1; all the typed getters share one
 * in-order scan that returns the first match.
 */
namespace Norvirex.AppDevKit.Query2.Communication.BrYNSvc
{
    internal class KeyValues
    {
        private dynamic obj;

        protected KeyValues(dynamic obj)
        {
            this.obj = obj;
        }
        private T GetValue<T>(string key)
        {
            object[,] arrs = obj;
            int i = arrs.GetUpperBound(0) + 1;
            for (int j = 0; j < i; j++)
            {
                if ((string)arrs[j, 0] == key)
                {
                    return (T)arrs[j, 1];
                }
            }
            // A key found in no row yields default(T), such as 0 or null.
            return default(T);
        }
        protected uint GetValue(string key)
        {
            return GetValue<uint>(key);
        }
        protected string GetString(string key)
        {
            return GetValue<string>(key);
        }
        protected bool GetBoolean(string key)
        {
            return GetValue<uint>(key) == 0 ? false : true;
        }
        protected dynamic GetDynamic(string key)
        {
            return GetValue<dynamic>(key);
        }
    }
}
