/*
 * Describes a vertex layout as an ordered, non-empty array of vertex elements, whose byte stride
 * is the sum of the element strides, computed once in the constructor. The layout can be
 * enumerated and filtered by channel binding, and it can be compared two ways. IsCompatible checks
 * that this layout matches the start of another by usage and value type, while Equals requires the
 * same stride and element-by-element equality.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;

namespace LorsaRa.Modelling.Scene.Viewers
{
    public class VertexDeclaration : ICompatible<VertexDeclaration>, IEnumerable<IVertexElement>
    {
        IVertexElement[] _declaration;
        int _stride = 0;

        public VertexDeclaration(params IVertexElement[] elements)
        {
            ValidationHelper.ValidateNonNullArgument(elements, "elements");
            ValidationHelper.ValidateArgument(elements.Length, 0, ComparisonOperators.Greater, "elements.Lenght");
            // The caller's array is stored as given, so later changes to it would alter the
            // elements but not the cached stride.
            _declaration = elements;
            // Example: elements of 12 and 8 bytes give a stride of 20.
            foreach (var item in elements)
            {
                _stride += item.Stride;
            }
        }

        public int Stride { get { return _stride; } }
        public int ElementCount { get { return _declaration.Length; } }

        #region IEnumerable<IVertexElement> Members

        public IEnumerator<IVertexElement> GetEnumerator()
        {
            return ((IEnumerable<IVertexElement>)_declaration).GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _declaration.GetEnumerator();
        }

        #endregion

        #region ICompatible<VertexDeclaration> Members

        public bool IsCompatible(VertexDeclaration other)
        {
            // This declaration must be a prefix of the other by usage and value type; extra
            // trailing elements in other are allowed. For example [position] is compatible with
            // [position, normal], but not the reverse. Strides are not compared.
            if (other == null || _declaration.Length > other._declaration.Length)
                return false;
            for (int i = 0; i < _declaration.Length; i++)
            {
                IVertexElement d = _declaration[i];
                IVertexElement o = other._declaration[i];
                if (d.Usage != o.Usage || d.ValueType != o.ValueType)
                    return false;
            }
            return true;
        }
        #endregion

        public override bool Equals(object obj)
        {
            if (!(obj is VertexDeclaration))
                return false;

            VertexDeclaration other = obj as VertexDeclaration;
            if (Stride != other.Stride)
                return false;
            if (_declaration.Length != other._declaration.Length)
                return false;
            for (int i = 0; i < _declaration.Length; i++)
            {
                if (!_declaration[i].Equals(other._declaration[i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Equal declarations always have equal strides, so the stride is a consistent hash.
        /// </summary>
        public override int GetHashCode()
        {
            return Stride;
        }

        /// <summary>
        /// Yields lazily in declaration order.
        /// </summary>
        public IEnumerable<IVertexElement> ChildrenElements()
        {
            foreach (var element in _declaration)
            {
                if (element.ChannelBind == ChannelBind.Children)
                    yield return element;
            }
        }

        public IEnumerable<IVertexElement> PointsElements()
        {
            foreach (var element in _declaration)
            {
                if (element.ChannelBind == ChannelBind.Points)
                    yield return element;
            }
        }

        public bool HasPerChildrenElements()
        {
            foreach (IVertexElement element in _declaration)
            {
                if (element.ChannelBind == ChannelBind.Children)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the largest single element stride, for example 12 for elements of 12, 8 and 4
        /// bytes.
        /// </summary>
        public int MaxElementStride()
        {
            int stride = 0;
            foreach (var element in _declaration)
            {
                if(element.Stride > stride)
                {
                    stride = element.Stride;
                }
            }
            return stride;
        }
    }
}
