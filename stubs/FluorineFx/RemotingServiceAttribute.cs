// Stand-in for the FluorineFx remoting library (Flash/Flex AMF gateway for .NET), which no package registry serves here.
// Only the one member the code uses: the attribute that marks a class as a remoting service for Flex clients.
// Without the AMF gateway nothing reads it; the marked class is called directly.
using System;

namespace FluorineFx
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class RemotingServiceAttribute : Attribute
    {
        public RemotingServiceAttribute()
        {
        }
    }
}
