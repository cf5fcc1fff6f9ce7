// Stand-in for Dynamo's DynamoCore assembly (Dynamo.Graph.Nodes): the attributes that name,
// describe and file DynaMEP's nodes in Dynamo's library. Dynamo itself is not served by any registry.
using System;

namespace Dynamo.Graph.Nodes
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class NodeCategoryAttribute : Attribute
    {
        public NodeCategoryAttribute(string category) { ElementCategory = category; }
        public string ElementCategory { get; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class NodeNameAttribute : Attribute
    {
        public NodeNameAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class NodeDescriptionAttribute : Attribute
    {
        public NodeDescriptionAttribute(string description) { ElementDescription = description; }
        public string ElementDescription { get; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class NodeSearchTagsAttribute : Attribute
    {
        public NodeSearchTagsAttribute(params string[] tags) { Tags = tags; }
        public string[] Tags { get; }
    }
}
