using System;

namespace Morph.CSContracts
{
    /// <summary>
    /// Event data that carries one object.
    /// </summary>
    internal class ObjectEventArgs : EventArgs
    {
        public ObjectEventArgs(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }

    internal delegate void ObjectEventHandler(object sender, ObjectEventArgs e);

    /// <summary>
    /// Event data that carries one value of a known type.
    /// </summary>
    internal class ObjectEventArgs<T> : EventArgs
    {
        public ObjectEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }

    internal delegate void ObjectEventHandler<T>(object sender, ObjectEventArgs<T> e);

    /// <summary>
    /// Event data that carries one string.
    /// </summary>
    internal class StringEventArgs : EventArgs
    {
        public StringEventArgs(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }

    internal delegate void StringEventHandler(object sender, StringEventArgs e);
}
