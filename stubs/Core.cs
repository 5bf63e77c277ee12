// Stand-in for the CAD host's API (not the host itself): object ids, the object root, the
// plug-in entry points and the dialog interface, just enough for the plug-in to run.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Multicad
{
    /// <summary>Id of a drawing object; the default value is the null id.</summary>
    public struct McObjectId : IEquatable<McObjectId>
    {
        internal readonly long Value;
        internal McObjectId(long value) { Value = value; }
        public bool IsNull { get { return Value == 0; } }
        /// <summary>The object with this id in an open drawing, or null.</summary>
        public McObject GetObject() { return DatabaseServices.McDocumentsManager.Find(this); }
        public bool Equals(McObjectId other) { return Value == other.Value; }
        public override bool Equals(object obj) { return obj is McObjectId && Equals((McObjectId)obj); }
        public override int GetHashCode() { return Value.GetHashCode(); }
        public static bool operator ==(McObjectId a, McObjectId b) { return a.Value == b.Value; }
        public static bool operator !=(McObjectId a, McObjectId b) { return a.Value != b.Value; }
        public override string ToString() { return Value.ToString(); }
    }

    /// <summary>Root of drawing objects. An entity and its database part are two views of one object.</summary>
    public class McObject
    {
        public McObjectId ID { get; internal set; }
        internal virtual McObject OtherView { get { return null; } }
        /// <summary>This object, or its other view, as a T; null when neither is one.</summary>
        public T Cast<T>() where T : class
        {
            return this as T ?? (OtherView as T);
        }
    }

    public static class Util
    {
        public static string ObjectToString(object value) { return value == null ? "" : value.ToString(); }
    }

    public class ExValue { }
}

namespace Multicad.DataServices
{
    public class McUndoPoint { }

    /// <summary>A dialog that the host creates and shows.</summary>
    public interface IMgdDialog
    {
        IntPtr GetHandle();
        bool OnEvent(int Event, object param1, object param2);
        void Clear();
        IMgdDialog createEntity(string typeEntity, List<object> objs);
        void SetUndoPoint(McUndoPoint undoPoint);
        bool ShowForm(IWin32Window parent);
        bool SetValues(List<ExValue> vls);
        List<ExValue> GetValues();
        bool SetParameter(string name, object val);
        object GetParameter(string name);
        bool SetObjects(List<McObjectId> objects);
    }
}

namespace Multicad.Runtime
{
    /// <summary>What the host calls when it loads and unloads the plug-in.</summary>
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    [Flags]
    public enum CommandFlags { Modal = 0, Session = 1 }

    /// <summary>Registers a method as a command that the user types.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string name) : this(name, CommandFlags.Modal) { }
        public CommandMethodAttribute(string name, CommandFlags flags) { Name = name; }
        public string Name { get; private set; }
    }
}
