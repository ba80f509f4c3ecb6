/*
 * A named, ordered list of value-color stops, with a reversed copy that is built lazily. Equality
 * and hash code depend on Name only, so two scales with the same name but different stops compare
 * equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WpfVisualLib
{
    public class LegendColorScale
    {
        public String Name { get; set; }
        public List<LegendColorScaleItem> Scale { get; set; }
        private List<LegendColorScaleItem> inverseScale;
        /// <summary>
        /// Built on first read by mapping each stop value v to 1 - v and reversing the order, so
        /// stops 0, 0.25, 1 become 0, 0.75, 1. The result is cached and is not rebuilt if Scale
        /// changes later. It is null while Scale is null or empty.
        /// </summary>
        public List<LegendColorScaleItem> InverseScale
        {
            get
            {
                if (inverseScale == null && Scale != null && Scale.Count > 0)
                {
                    inverseScale = Scale.Select(s => new LegendColorScaleItem(1 - s.Value, s.Color)).ToList();
                    inverseScale.Reverse();
                }

                return inverseScale;
            }
        }

        public LegendColorScale()
        {
            Scale = new List<LegendColorScaleItem>();
        }

        /// <summary>
        /// Copies each stop through the item's own Clone. The cached inverse is not copied; the
        /// copy rebuilds it when it is first read.
        /// </summary>
        public LegendColorScale Clone()
        {
            LegendColorScale ret = new LegendColorScale();
            ret.Name = Name;

            foreach (LegendColorScaleItem item in Scale)
            {
                ret.Scale.Add(item.Clone());
            }

            return ret;
        }

        public override bool Equals(object obj)
        {
            LegendColorScale otherScale = obj as LegendColorScale;

            if (otherScale != null)
            {
                return otherScale.Name == Name;
            }

            return false;
        }

        public override int GetHashCode()
        {
            return Name == null ? 0 : Name.GetHashCode();
        }
    }
}
