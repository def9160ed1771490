// Part of the plain engine stand-in: the marker for native callbacks (needed by ahead-of-time builds; a marker only).
using System;

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }
}
