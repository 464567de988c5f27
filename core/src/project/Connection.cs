/*
 * Serializable edge from one node's numbered output signal to another node, with both nodes
 * identified by Guid and read-only from outside. clone returns a new instance with the same three
 * values.
 */
using System;
using System.Runtime.Serialization;

namespace core.project
{
    [
        DataContract(Namespace = "braralio"),
    ]
    public class Connection
    {
        [
            DataMember(Name = "FromNode")
        ]
        public Guid fromNode { get; private set; }

        [
            DataMember(Name = "FromSignal")
        ]
        public int fromSignal { get; private set; }

        [
            DataMember(Name = "ToNode")
        ]
        public Guid toNode { get; private set; }

        /// <summary>
        /// No checks are made, so an empty Guid or a negative signal index is stored as given.
        /// </summary>
        public Connection(Guid a, int b, Guid c)
        {
            fromNode = a;
            fromSignal = b;
            toNode = c;
        }

        public Connection clone()
        {
            return new Connection(fromNode, fromSignal, toNode);
        }
    }
}
