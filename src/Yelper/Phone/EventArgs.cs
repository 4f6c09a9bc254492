/*
 * Generic event argument carrying one read-only value, used by YelperApp.LoginStatusChanged.
 */
using System;

namespace Yelper.Phone
{
    public class EventArgs<T> : EventArgs
    {
        public T Value { get; private set; }

        public EventArgs(T value) {
            Value = value;
        }
    }
}
