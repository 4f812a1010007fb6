// Stand-in for the game and its script API: a plain game world, flat ground at height 0, one player on
// foot and a gameplay camera that the host turns. What the game would do or show is printed, one line a
// thing, and kept in Log where a test can read it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using GTA.Math;

namespace GTA
{
    public static class World
    {
        static readonly Dictionary<int, Entity> entities = new Dictionary<int, Entity>();
        static int lastHandle;
        internal static int LastCamera;
        internal static Ped Player;
        internal static readonly HashSet<string> AnimDicts = new HashSet<string>();

        public static readonly List<string> Log = new List<string>();
        // The game's content, by model name; a test may take one out.
        public static readonly HashSet<string> Content = new HashSet<string>();

        static World()
        {
            Reset();
        }

        public static Vehicle CreateVehicle(Model model, Vector3 position, float heading) =>
            Add(new Vehicle(), model, position, heading);

        public static Prop CreateProp(Model model, Vector3 position, bool dynamic, bool onGround) =>
            Add(new Prop(), model, position, 0f);

        public static bool GetGroundHeight(Vector3 position, out float height, GetGroundHeightMode mode)
        {
            height = 0f;
            return true;
        }

        public static void AddExplosion(Vector3 position, ExplosionType type, float radius, float cameraShake,
            Ped owner, bool audible, bool invisible)
        {
            Print($"AddExplosion({type}, {position}, {radius}, {cameraShake})");
        }

        // The host's part: a new world for a test, and one frame's move.
        public static void Reset()
        {
            entities.Clear();
            lastHandle = 0;
            LastCamera = 0;
            AnimDicts.Clear();
            Content.Clear();
            Content.Add("rcmavic");
            Content.Add("prop_cs_tablet");
            GameplayCamera.Heading = 0f;
            GameplayCamera.Pitch = 0f;
            Player = Add(new Ped(), new Model("player"), new Vector3(0f, 0f, 1f), 0f);
            Log.Clear();
        }

        // Moves every entity by its velocity; one with collision on that reaches the ground stops there.
        public static void Step(float seconds)
        {
            foreach (Entity entity in entities.Values)
            {
                Vector3 next = entity.Position + entity.Velocity * seconds;
                entity.HasCollided = entity.HasCollision && next.Z <= 0f;
                if (entity.HasCollided)
                {
                    next = new Vector3(entity.Position.X, entity.Position.Y, 0f);
                    entity.Velocity = new Vector3();
                }
                entity.Position = next;
            }
        }

        internal static void Print(string line)
        {
            Console.WriteLine(line);
            Log.Add(line);
        }

        internal static Entity Get(int handle) => entities[handle];

        internal static void Remove(Entity entity)
        {
            entities.Remove(entity.Handle);
            Print($"Delete #{entity.Handle}");
        }

        // Heading of the direction (x, y) in degrees, 0..360.
        internal static float HeadingOf(float x, float y)
        {
            float heading = (float)(System.Math.Atan2(-x, y) * 180 / System.Math.PI);
            return heading < 0f ? heading + 360f : heading;
        }

        // Unit vector of a heading and a pitch in degrees.
        internal static Vector3 Direction(float heading, float pitch)
        {
            double h = heading * System.Math.PI / 180, p = pitch * System.Math.PI / 180;
            return new Vector3((float)(-System.Math.Sin(h) * System.Math.Cos(p)),
                (float)(System.Math.Cos(h) * System.Math.Cos(p)), (float)System.Math.Sin(p));
        }

        static T Add<T>(T entity, Model model, Vector3 position, float heading) where T : Entity
        {
            entity.Handle = ++lastHandle;
            entity.Position = position;
            entity.Heading = heading;
            entities.Add(entity.Handle, entity);
            Print($"Create{typeof(T).Name} {model} #{entity.Handle} at {position} heading {heading}");
            return entity;
        }
    }

    public static class Game
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();

        public static Player Player { get; } = new Player();
        public static int GameTime => (int)clock.ElapsedMilliseconds;
    }

    public sealed class Player
    {
        public Ped Character => World.Player;
    }

    public static class GameplayCamera
    {
        // Degrees, turned by the host as the mouse turns them in the game.
        public static float Heading { get; set; }
        public static float Pitch { get; set; }

        public static Vector3 Direction => World.Direction(Heading, Pitch);
    }
}
