using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using AlnoZa.AppFxApi.Defs;
using AlnoZa.Utils;

namespace AlnoZa.AppFxApi
{
    /// <summary>
    /// A plug-in of the host converter: the host creates it by type name, calls Init once with its
    /// main window and settings, then sends it actions.
    /// </summary>
    public interface IAppExtender
    {
        void Init(ILogWriter log, Form mainForm, ILocalizedFormList locMgr, IPropsCache propsCacheAndProvider, IPropMan propman, string regKey);
        object DoAction(string action, Form form, object obj1, object obj2, object obj3 = null);
        object DoAction(ACT action, Form form, object obj1, object obj2, object obj3 = null);
        object Get(string name);
        object Get(PN name);
    }

    /// <summary>The host's localized forms; handed in by the host.</summary>
    public interface ILocalizedFormList
    {
    }

    /// <summary>The host's settings cache; the host hands in a PropsProvider.</summary>
    public interface IPropsCache
    {
    }

    /// <summary>The host's settings manager; handed in by the host.</summary>
    public interface IPropMan
    {
    }

    /// <summary>
    /// The host's settings store, kept in memory. A name never set reads as the default given to
    /// addStorableValue, else as the caller's default.
    /// </summary>
    public class PropsProvider : IPropsCache
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void addStorableValue(string name, object defaultValue)
        {
            if (!values.ContainsKey(name))
                values[name] = defaultValue;
        }

        public void set(string name, object value)
        {
            values[name] = value;
        }

        public T get<T>(string name, T defaultValue)
        {
            object value;
            if (!values.TryGetValue(name, out value) || value == null)
                return defaultValue;
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        public int getInt(string name)
        {
            return get<int>(name, 0);
        }

        public bool getBool(string name)
        {
            return get<bool>(name, false);
        }

        public string getString(string name)
        {
            return get<string>(name, null);
        }
    }
}
