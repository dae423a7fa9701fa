// Stand-in for CODESYS: visualization elements and the element creators (frame element).
using System;
using System.Collections.Generic;
using _3S.CoDeSys.Core.Components;

namespace _3S.CoDeSys.VisualElem
{
    public enum VisuEnumIsotropicType
    {
        visuIsotropie,
        visuAnisotropie,
        visuFixed
    }

    public interface IVisualElem
    {
        string Name { get; }
        Guid Identification { get; set; }
        void SetRect(int nLeft, int nTop, int nRight, int nBottom);
    }

    public interface IVisualElem6 : IVisualElem
    {
        Guid Id { get; set; }
    }

    /// <summary>Creates the element of one kind; the frame creator also sets the visualizations a frame shows.</summary>
    public interface IFrameCreator2
    {
        VisuEnumIsotropicType ScaleType { get; set; }
        void SetContainedVisualizations(string[] visualizationNames, int nProjectHandle, Guid applicationGuid);
        IVisualElem CreateVisualElement(string stName);
    }

    public interface IVisualElemCreatorFactory
    {
        object CreateInstance(string stElementType);
    }

    public class VisualElem : IVisualElem6
    {
        public VisualElem(string name, string elementType) { Name = name; ElementType = elementType; }
        public string Name { get; }
        public string ElementType { get; }
        public Guid Identification { get; set; }
        public Guid Id { get; set; }
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
        /// <summary>For a frame: the visualizations it shows.</summary>
        public string[] ContainedVisualizations { get; set; } = new string[0];
        public VisuEnumIsotropicType ScaleType { get; set; }

        public void SetRect(int nLeft, int nTop, int nRight, int nBottom)
        {
            Left = nLeft; Top = nTop; Right = nRight; Bottom = nBottom;
        }
    }

    public class FrameCreator : IFrameCreator2
    {
        private string[] _visualizations = new string[0];

        public VisuEnumIsotropicType ScaleType { get; set; }

        public void SetContainedVisualizations(string[] visualizationNames, int nProjectHandle, Guid applicationGuid)
        {
            _visualizations = (string[])(visualizationNames ?? throw new ArgumentNullException(nameof(visualizationNames))).Clone();
        }

        public IVisualElem CreateVisualElement(string stName)
        {
            return new VisualElem(stName, "VisuFbFrame") { ContainedVisualizations = _visualizations, ScaleType = ScaleType };
        }
    }

    [TypeGuid("{5B0E7C0B-0D6A-4F52-9C1E-3C2E4A9B7D11}")]
    public class VisualElemCreatorFactory : IVisualElemCreatorFactory
    {
        private static readonly Dictionary<string, Func<object>> Creators = new Dictionary<string, Func<object>>
        {
            { "VisuFbFrame", () => new FrameCreator() },
        };

        public object CreateInstance(string stElementType)
        {
            return Creators.TryGetValue(stElementType, out var create) ? create() : throw new ArgumentException("Unknown element type " + stElementType);
        }
    }
}
