// Stand-in for the game and its script API: entities, models and the player's tasks in a plain world
// with no physics engine. Headings are in degrees and turn as the game's do: 0 faces +Y (north), 90 faces
// -X (west).
using System;
using GTA.Math;

namespace GTA
{
    public abstract class Entity
    {
        public int Handle { get; internal set; }
        public Vector3 Position { get; set; }
        public float Heading { get; set; }
        public bool IsInvincible { get; set; }

        // Kept by SET_ENTITY_VELOCITY and SET_ENTITY_COLLISION; World.Step moves the entity.
        internal Vector3 Velocity;
        internal bool HasCollision = true;
        internal bool HasCollided;

        public Vector3 ForwardVector => World.Direction(Heading, 0f);

        public Vector3 Rotation => new Vector3(0f, 0f, Heading);

        public void Delete()
        {
            World.Remove(this);
        }
    }

    public sealed class Vehicle : Entity
    {
    }

    public sealed class Prop : Entity
    {
    }

    public sealed class Ped : Entity
    {
        public Ped()
        {
            Task = new TaskInvoker(this);
        }

        public bool IsOnFoot { get; set; } = true;
        public TaskInvoker Task { get; }
    }

    public sealed class TaskInvoker
    {
        readonly Ped ped;

        internal TaskInvoker(Ped ped)
        {
            this.ped = ped;
        }

        public void PlayAnimation(string dict, string anim, float blendIn, float blendOut, int duration,
            AnimationFlags flags, float playbackRate)
        {
            World.Print($"PlayAnimation(#{ped.Handle}, {dict}, {anim}, {blendIn}, {blendOut}, {duration}, {flags}, {playbackRate})");
        }

        public void ClearAll()
        {
            World.Print($"ClearAll(#{ped.Handle})");
        }
    }

    [Flags]
    public enum AnimationFlags
    {
        Loop = 1,
        AllowRotation = 2,
    }

    public enum ExplosionType
    {
        Rocket,
    }

    public enum GetGroundHeightMode
    {
        Normal,
    }

    public sealed class Model
    {
        readonly string name;

        public Model(string name)
        {
            this.name = name;
        }

        // The game's content is always at hand here, so there is nothing to load.
        public void Request(int timeout)
        {
        }

        public bool IsInCdImage => World.Content.Contains(name);
        public bool IsValid => World.Content.Contains(name);

        public override string ToString() => name;
    }
}
