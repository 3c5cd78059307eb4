// Stand-in for the engine (EcBase): not the real engine.
// A node of a tree that is read from its owner on demand (the physical tree of the slaves): parent, value and a
// pre-order walk through the node and everything below it.
using System;
using System.Collections.Generic;

namespace EcBase
{
    public class EcBaseTreeNode<T>
    {
        private readonly Func<EcBaseTreeNode<T>> _PARENT;
        private readonly Func<IEnumerable<EcBaseTreeNode<T>>> _CHILDREN;

        internal EcBaseTreeNode(T value, Func<EcBaseTreeNode<T>> parent, Func<IEnumerable<EcBaseTreeNode<T>>> children)
        {
            Value = value;
            _PARENT = parent;
            _CHILDREN = children;
        }

        public T Value { get; private set; }

        public EcBaseTreeNode<T> Parent
        {
            get { return _PARENT(); }
        }

        public IEnumerable<EcBaseTreeNode<T>> Children
        {
            get { return _CHILDREN(); }
        }

        /// <summary>This node, then each child's subtree in order.</summary>
        public IEnumerable<EcBaseTreeNode<T>> PreOrderTraversalEnumerator
        {
            get
            {
                var stack = new Stack<EcBaseTreeNode<T>>();
                stack.Push(this);
                while (stack.Count > 0)
                {
                    EcBaseTreeNode<T> node = stack.Pop();
                    yield return node;
                    var children = new List<EcBaseTreeNode<T>>(node.Children);
                    for (int i = children.Count - 1; i >= 0; i--)
                    {
                        stack.Push(children[i]);
                    }
                }
            }
        }
    }
}
