// Stand-in for Dynamo's DynamoServices (Autodesk.DesignScript.Runtime): the attributes that tell
// Dynamo which members are nodes, what a node's outputs are called and what an input defaults to.
using System;

namespace Autodesk.DesignScript.Runtime
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class IsVisibleInDynamoLibraryAttribute : Attribute
    {
        public IsVisibleInDynamoLibraryAttribute(bool visible) { Visible = visible; }
        public bool Visible { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MultiReturnAttribute : Attribute
    {
        public MultiReturnAttribute(params string[] keys) { ReturnKeys = keys; }
        public string[] ReturnKeys { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class DefaultArgumentAttribute : Attribute
    {
        public DefaultArgumentAttribute(string argumentExpression) { ArgumentExpression = argumentExpression; }
        public string ArgumentExpression { get; }
    }
}
