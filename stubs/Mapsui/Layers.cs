// Stand-in for the Mapsui map library (layers and features), written for this project because the
// real Mapsui 5 package is not served here. Only the members the app calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mapsui.Layers;
using Mapsui.Styles;
using NetTopologySuite.Geometries;

namespace Mapsui.Layers
{
    public interface ILayer
    {
        string Name { get; }
        double Opacity { get; set; }
    }

    public abstract class BaseLayer : ILayer
    {
        public string Name { get; set; } = "";
        public double Opacity { get; set; } = 1;

        /// <summary>Tells the map (and so its control) that the layer's data changed.</summary>
        public void DataHasChanged() => DataChanged?.Invoke();

        internal event Action? DataChanged;
    }

    /// <summary>A layer of features kept in memory; the only layer the control draws.</summary>
    public class MemoryLayer : BaseLayer
    {
        public MemoryLayer(string layerName) => Name = layerName;

        public IEnumerable<IFeature> Features { get; set; } = [];

        /// <summary>A style applied to every feature besides its own styles; null for none.</summary>
        public IStyle? Style { get; set; }
    }

    /// <summary>The map's layers, drawn in order: index 0 first (bottom), the last on top.</summary>
    public class LayerCollection : IEnumerable<ILayer>
    {
        private readonly List<ILayer> _layers = new();
        private readonly object _gate = new();

        /// <summary>Inserts the layer at <paramref name="index"/> (clamped); a negative index appends.</summary>
        public void Add(ILayer layer, int index = -1) => Insert(index < 0 ? int.MaxValue : index, layer);

        /// <summary>Inserts the layer at <paramref name="index"/> (clamped). The group is ignored.</summary>
        public void Insert(int index, ILayer layer, int group = 0)
        {
            lock (_gate)
            {
                _layers.Insert(Math.Clamp(index, 0, _layers.Count), layer);
            }
            if (layer is BaseLayer baseLayer)
            {
                baseLayer.DataChanged += OnChanged;
            }
            OnChanged();
        }

        public bool Remove(ILayer layer)
        {
            bool removed;
            lock (_gate)
            {
                removed = _layers.Remove(layer);
            }
            if (removed)
            {
                if (layer is BaseLayer baseLayer)
                {
                    baseLayer.DataChanged -= OnChanged;
                }
                OnChanged();
            }
            return removed;
        }

        /// <summary>Enumerates a snapshot, bottom layer first.</summary>
        public IEnumerator<ILayer> GetEnumerator()
        {
            lock (_gate)
            {
                return _layers.ToList().GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal event Action? Changed;

        private void OnChanged() => Changed?.Invoke();
    }

    public interface IFeature
    {
        ICollection<IStyle> Styles { get; }

        /// <summary>A named field; returns exactly the object stored (null when absent).</summary>
        object? this[string key] { get; set; }

        object? Data { get; set; }
    }

    public abstract class BaseFeature : IFeature
    {
        private readonly Dictionary<string, object?> _fields = new();

        public ICollection<IStyle> Styles { get; } = new List<IStyle>();

        public object? this[string key]
        {
            get => _fields.GetValueOrDefault(key);
            set => _fields[key] = value;
        }

        public object? Data { get; set; }
    }

    public class PointFeature : BaseFeature
    {
        public PointFeature(MPoint point) => Point = point;

        public MPoint Point { get; }
    }

    /// <summary>A tile image as a feature. Never drawn by the stand-in control.</summary>
    public class RasterFeature : BaseFeature
    {
        public RasterFeature(MRaster? raster)
        {
        }
    }
}

namespace Mapsui.Nts
{
    /// <summary>A NetTopologySuite geometry as a feature; line strings are drawn as polylines.</summary>
    public class GeometryFeature : BaseFeature
    {
        public GeometryFeature(Geometry? geometry) => Geometry = geometry;

        public Geometry? Geometry { get; }
    }
}
