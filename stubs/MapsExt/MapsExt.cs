// Stand-in for MapsExtended (custom maps): map data holders that serialize to its JSON, and the current map per MapManager.
using MapsExt.MapObjects;
using UnityEngine;

namespace MapsExt
{
    public enum CurveType { Linear = 0, EaseIn = 1, EaseOut = 2, EaseInOut = 3 }

    public class CustomMapSettings
    {
        public Vector2 MapSize;
        public float ViewportHeight;
        public CustomMapSettings(Vector2 mapSize, float viewportHeight) { MapSize = mapSize; ViewportHeight = viewportHeight; }
    }

    public class CustomMap
    {
        public string Id;
        public string Name;
        public string Version;
        public CustomMapSettings Settings;
        public MapObjectData[] MapObjects;
        public CustomMap(string id, string name, string version, CustomMapSettings settings, MapObjectData[] mapObjects)
        { Id = id; Name = name; Version = version; Settings = settings; MapObjects = mapObjects; }
    }

    public class AnimationKeyframe
    {
        public Properties.ILinearProperty[] ComponentValues;
        public float Duration = 1f;
        public CurveType CurveType;
        public AnimationKeyframe(Properties.ILinearProperty[] componentValues) { ComponentValues = componentValues; }
    }

    public static class MapsExtended
    {
        /// <summary>Places each map object under <paramref name="container"/> (named by kind, at its position, scale and
        /// rotation, with a renderer and collider for solid pieces, and its MapObjectInstance id), and makes
        /// <paramref name="mapData"/> MapManager.instance's current custom map. Animations are not played.</summary>
        public static void LoadMap(GameObject container, CustomMap mapData)
        {
            foreach (var d in mapData.MapObjects)
            {
                var go = new GameObject(d.GetType().Name.Replace("Data", ""));
                go.transform.SetParent(container.transform, false);
                go.SetActive(d.Active);
                go.AddComponent<MapObjectInstance>().MapObjectId = d.MapObjectId;
                switch (d)
                {
                    case SpatialMapObjectData s:
                        go.transform.position = s.Position.Value;
                        go.transform.localScale = new Vector3(s.Scale.Value.x, s.Scale.Value.y, 1f);
                        go.transform.rotation = Quaternion.Euler(0f, 0f, s.Rotation.Value);
                        go.AddComponent<SpriteRenderer>();
                        // In MapsExtended these kinds become working game objects: boxes and balls
                        // are moved by physics and saws deal damage. Here each one gets only an
                        // empty SpriteRenderer and a collider, a circle for round kinds and a box
                        // for the rest, so nothing moves or hurts.
                        if (d is GroundCircleData || d is BallData || d is SawData || d is SawDynamicData) go.AddComponent<CircleCollider2D>();
                        else go.AddComponent<BoxCollider2D>();
                        break;
                    // A rope becomes one bare object at its start point, with nothing tied to its
                    // end. In MapsExtended the rope joins both ends.
                    case RopeData r: go.transform.position = r.Position.StartPosition; break;
                    case SpawnData sp: go.transform.position = sp.Position.Value; break;
                }
            }
            MapManager.instance.SetCurrentCustomMap(mapData);
        }
    }

    public static class MapManagerExtensions
    {
        /// <summary>The MapsExtended map the scene was built from, or null for a classic map.</summary>
        public static CustomMap GetCurrentCustomMap(this MapManager instance) => instance.customMap;
        public static void SetCurrentCustomMap(this MapManager instance, CustomMap map) => instance.customMap = map;
    }
}

namespace MapsExt.Properties
{
    public interface ILinearProperty { }

    public class PositionProperty : ILinearProperty
    {
        public Vector2 Value;
        public PositionProperty(float x, float y) { Value = new Vector2(x, y); }
    }

    public class ScaleProperty : ILinearProperty
    {
        public Vector2 Value;
        public ScaleProperty(float x, float y) { Value = new Vector2(x, y); }
    }

    public class RotationProperty : ILinearProperty
    {
        public float Value;
        public RotationProperty(float angle) { Value = angle; }
    }

    public class DamageableProperty
    {
        public bool Value;
        public DamageableProperty(bool value) { Value = value; }
    }

    public class AnimationProperty
    {
        public AnimationKeyframe[] Keyframes;
        public AnimationProperty(AnimationKeyframe[] keyframes) { Keyframes = keyframes; }
    }

    public class RopePositionProperty
    {
        public Vector2 StartPosition;
        public Vector2 EndPosition;
        public RopePositionProperty(Vector2 start, Vector2 end) { StartPosition = start; EndPosition = end; }
    }

    public class SpawnIDProperty
    {
        public int Id;
        public int TeamId;
        public SpawnIDProperty(int id, int teamId) { Id = id; TeamId = teamId; }
    }
}

namespace MapsExt.MapObjects
{
    public abstract class MapObjectData
    {
        public string MapObjectId;
        public bool Active = true;
    }

    public abstract class SpatialMapObjectData : MapObjectData
    {
        public Properties.PositionProperty Position;
        public Properties.ScaleProperty Scale;
        public Properties.RotationProperty Rotation;
        public Properties.AnimationProperty Animation;
    }

    public class GroundData : SpatialMapObjectData { }
    public class GroundCircleData : SpatialMapObjectData { }
    public class BoxData : SpatialMapObjectData { }
    public class BoxDestructibleData : SpatialMapObjectData { public Properties.DamageableProperty DamageableByEnvironment = new Properties.DamageableProperty(true); }
    public class SawData : SpatialMapObjectData { }
    public class SawDynamicData : SpatialMapObjectData { }
    public class BallData : SpatialMapObjectData { }

    public class RopeData : MapObjectData { public Properties.RopePositionProperty Position; }

    public class SpawnData : MapObjectData
    {
        public Properties.SpawnIDProperty Id;
        public Properties.PositionProperty Position;
    }

    /// <summary>On each placed map object: the id of the data it was built from.</summary>
    public class MapObjectInstance : MonoBehaviour
    {
        public string MapObjectId;
    }
}
