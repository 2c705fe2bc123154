// Stand-in for UnityEngine.Timeline (Unity's Timeline package): a timeline asset with a fixed
// duration and a marker track; no track is evaluated. A timeline file is a PlayableAsset file
// naming this class: {"$type": "UnityEngine.Timeline.TimelineAsset, Stubs", "m_Duration": 0.5,
// "m_Markers": [{"$type": "<marker type>, <assembly>", "m_Time": 0.2, fields...}, ...]}.
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public interface IMarker
    {
        double time { get; set; }
    }

    public abstract class Marker : ScriptableObject, IMarker
    {
        [SerializeField] double m_Time;

        /// Seconds from the start of the timeline.
        public double time { get { return m_Time; } set { m_Time = value; } }
    }

    public class MarkerTrack
    {
        readonly List<IMarker> markers;

        internal MarkerTrack(List<IMarker> markers) { this.markers = markers; }

        public IEnumerable<IMarker> GetMarkers() { return markers; }
    }

    public class TimelineAsset : PlayableAsset
    {
        [SerializeField] double m_Duration;
        [SerializeField, JsonProperty(ItemTypeNameHandling = TypeNameHandling.Auto)]
        List<IMarker> m_Markers = new List<IMarker>();
        [System.NonSerialized] MarkerTrack track;

        public override double duration { get { return m_Duration; } }

        /// The timeline's own marker track; the markers are in the order the file lists them.
        public MarkerTrack markerTrack { get { return track ?? (track = new MarkerTrack(m_Markers)); } }
    }
}
