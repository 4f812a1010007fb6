// Stand-in for the game and its script API: native calls. Hash members are plain values of this stand-in's
// own; every call is printed with its arguments, and the few natives that answer are answered from the
// stand-in's world.
using System;
using System.Collections.Generic;
using System.Globalization;
using GTA.Math;

namespace GTA.Native
{
    public enum Hash : ulong
    {
        SET_NIGHTVISION,
        SET_ENTITY_COLLISION,
        FREEZE_ENTITY_POSITION,
        CREATE_CAM_WITH_PARAMS,
        SET_CAM_ACTIVE,
        RENDER_SCRIPT_CAMS,
        SET_TIMECYCLE_MODIFIER,
        DESTROY_CAM,
        CLEAR_TIMECYCLE_MODIFIER,
        HAS_ANIM_DICT_LOADED,
        REQUEST_ANIM_DICT,
        ATTACH_ENTITY_TO_ENTITY,
        GET_PED_BONE_INDEX,
        GET_HEADING_FROM_VECTOR_2D,
        SET_ENTITY_HEADING,
        SET_ENTITY_VELOCITY,
        SET_CAM_COORD,
        SET_CAM_ROT,
        DRAW_RECT,
        GET_ENTITY_HEADING,
        PLAY_SOUND_FRONTEND,
        HAS_ENTITY_COLLIDED_WITH_ANYTHING,
        POINT_CAM_AT_COORD,
        SHAKE_CAM,
        SET_TIME_SCALE,
    }

    public class InputArgument
    {
        internal readonly object Value;

        InputArgument(object value)
        {
            Value = value;
        }

        public static implicit operator InputArgument(int value) => new InputArgument(value);

        public static implicit operator InputArgument(float value) => new InputArgument(value);

        public static implicit operator InputArgument(bool value) => new InputArgument(value);

        public static implicit operator InputArgument(string value) => new InputArgument(value);

        public override string ToString() =>
            Value is string ? "\"" + Value + "\"" : Convert.ToString(Value, CultureInfo.InvariantCulture);
    }

    public static class Function
    {
        static readonly List<int> bones = new List<int>();

        public static void Call(Hash hash, params InputArgument[] arguments)
        {
            Invoke(hash, arguments);
        }

        public static T Call<T>(Hash hash, params InputArgument[] arguments)
        {
            return (T)Convert.ChangeType(Invoke(hash, arguments), typeof(T), CultureInfo.InvariantCulture);
        }

        static object Invoke(Hash hash, InputArgument[] arguments)
        {
            // An enum value with no member prints as its number.
            World.Print(hash + "(" + string.Join(", ", (object[])arguments) + ")");
            object[] a = Array.ConvertAll(arguments, argument => argument.Value);

            switch (hash)
            {
                case Hash.CREATE_CAM_WITH_PARAMS:
                    return ++World.LastCamera;
                case Hash.REQUEST_ANIM_DICT:
                    World.AnimDicts.Add((string)a[0]);
                    break;
                // A dictionary counts as loaded as soon as it is requested here, while the game
                // streams it in and may take several frames.
                case Hash.HAS_ANIM_DICT_LOADED:
                    return World.AnimDicts.Contains((string)a[0]);
                case Hash.GET_PED_BONE_INDEX:
                    // Any ped gives the order in which each bone id was first asked for, counting
                    // from 0, not the game's index into that ped's skeleton.
                    if (!bones.Contains((int)a[1]))
                        bones.Add((int)a[1]);
                    return bones.IndexOf((int)a[1]);
                case Hash.GET_HEADING_FROM_VECTOR_2D:
                    return World.HeadingOf((float)a[0], (float)a[1]);
                case Hash.GET_ENTITY_HEADING:
                    return World.Get((int)a[0]).Heading;
                case Hash.SET_ENTITY_HEADING:
                    World.Get((int)a[0]).Heading = (float)a[1];
                    break;
                case Hash.SET_ENTITY_VELOCITY:
                    World.Get((int)a[0]).Velocity = new Vector3((float)a[1], (float)a[2], (float)a[3]);
                    break;
                case Hash.SET_ENTITY_COLLISION:
                    World.Get((int)a[0]).HasCollision = (bool)a[1];
                    break;
                case Hash.HAS_ENTITY_COLLIDED_WITH_ANYTHING:
                    return World.Get((int)a[0]).HasCollided;
            }
            return 0;
        }
    }
}
