using System.Xml.Serialization;
using System.Security.Principal;

namespace Welbeza.Solutions.Facade.DAMFacade
{
    /// <summary>
    /// This enum is used to know the object type
    /// </summary>
    public enum ObjectType { ENTITY, FACET }

    /// <summary>
    /// Struct used to pass multiple param to modify SecurityPolicy
    /// </summary>
    public struct ModifySecurityPolicyInput { public string InputXML; public string SharedDrivePath; public WindowsIdentity User; }

}
