// Stands in for GTA V's .NET script hook (v3 API): native calls. The game is not here, so
// Function.Call records each call and answers from Function.Results, which holds what a running
// game answers to the checks scripts make (screen faded in, assets and anim sets loaded).
using System;
using System.Collections.Generic;

namespace GTA.Native
{
    public class InputArgument
    {
        public object Value { get; protected set; }

        public InputArgument(object value) { Value = value; }

        public static implicit operator InputArgument(bool v) => new InputArgument(v);
        public static implicit operator InputArgument(int v) => new InputArgument(v);
        public static implicit operator InputArgument(uint v) => new InputArgument(v);
        public static implicit operator InputArgument(long v) => new InputArgument(v);
        public static implicit operator InputArgument(ulong v) => new InputArgument(v);
        public static implicit operator InputArgument(float v) => new InputArgument(v);
        public static implicit operator InputArgument(double v) => new InputArgument((float)v);
        public static implicit operator InputArgument(string v) => new InputArgument(v);
        public static unsafe implicit operator InputArgument(void* v) => new InputArgument((long)v);
        public static implicit operator InputArgument(Player v) => new InputArgument(v.Handle);
        public static implicit operator InputArgument(Entity v) => new InputArgument(v?.Handle ?? 0);
        public static implicit operator InputArgument(Model v) => new InputArgument(v.Hash);
        public static implicit operator InputArgument(PedGroup v) => new InputArgument(v?.Handle ?? 0);
        public static implicit operator InputArgument(RelationshipGroup v) => new InputArgument(v.Hash);

        public override string ToString() => Value?.ToString() ?? "null";
    }

    /// <summary>An out parameter of a native; it reads back what the call wrote, 0 when nothing.</summary>
    public class OutputArgument : InputArgument
    {
        public OutputArgument() : base(null) { }

        /// <summary>
        /// Nothing in this stub writes Value, so this gives default(T) on every call, while the
        /// script hook reads back what the native wrote.
        /// </summary>
        public T GetResult<T>() => Value == null ? default : (T)Convert.ChangeType(Value, typeof(T));
    }

    public static class Function
    {
        /// <summary>Every native called, in order.</summary>
        public static readonly List<(Hash hash, InputArgument[] args)> Calls = new List<(Hash, InputArgument[])>();

        /// <summary>What a native returns; natives not listed return their type's default.</summary>
        public static readonly Dictionary<Hash, object> Results = new Dictionary<Hash, object>
        {
            [Hash.IS_SCREEN_FADED_IN] = true,
            [Hash.HAS_NAMED_PTFX_ASSET_LOADED] = true,
            [Hash.HAS_ANIM_SET_LOADED] = true,
        };

        public static void Call(Hash hash, params InputArgument[] arguments)
        {
            // Only appends the hash and arguments to Calls; unlike the script hook, no native runs
            // in the game.
            Calls.Add((hash, arguments ?? Array.Empty<InputArgument>()));
        }

        public static T Call<T>(Hash hash, params InputArgument[] arguments)
        {
            Call(hash, arguments);
            // The answer comes from Results, or default(T) for an unlisted native, not from the
            // game; a stored value of another type makes the cast throw InvalidCastException.
            return Results.TryGetValue(hash, out var value) ? (T)value : default;
        }
    }

    /// <summary>Native names the scripts call; values are this stand-in's own.</summary>
    public enum Hash : ulong
    {
        ADD_AMMO_TO_PED = 1,
        ADD_DECAL = 2,
        ADD_SCENARIO_BLOCKING_AREA = 3,
        ATTACH_ENTITY_TO_ENTITY = 4,
        CLEAR_PED_NON_CREATION_AREA = 5,
        CLEAR_SEQUENCE_TASK = 6,
        CLEAR_TIMECYCLE_MODIFIER = 7,
        CLOSE_SEQUENCE_TASK = 8,
        DELETE_ALL_TRAINS = 9,
        DISABLE_VEHICLE_DISTANTLIGHTS = 10,
        GET_COLLISION_NORMAL_OF_LAST_HIT_FOR_ENTITY = 11,
        GET_ENTITY_BONE_INDEX_BY_NAME = 12,
        GET_GAMEPLAY_CAM_COORD = 13,
        GET_GAMEPLAY_CAM_ROT = 14,
        GET_PED_DRAWABLE_VARIATION = 15,
        GET_PED_TEXTURE_VARIATION = 16,
        GET_SCREEN_COORD_FROM_WORLD_COORD = 17,
        GET_WORLD_POSITION_OF_ENTITY_BONE = 18,
        GIVE_WEAPON_COMPONENT_TO_PED = 19,
        HAS_ANIM_SET_LOADED = 20,
        HAS_NAMED_PTFX_ASSET_LOADED = 21,
        HAS_PED_GOT_WEAPON_COMPONENT = 22,
        IS_SCREEN_FADED_IN = 23,
        OPEN_SEQUENCE_TASK = 24,
        REMOVE_PARTICLE_FX_FROM_ENTITY = 25,
        REMOVE_WEAPON_COMPONENT_FROM_PED = 26,
        REQUEST_ANIM_SET = 27,
        REQUEST_NAMED_PTFX_ASSET = 28,
        RESET_PED_MOVEMENT_CLIPSET = 29,
        SET_ALL_LOW_PRIORITY_VEHICLE_GENERATORS_ACTIVE = 30,
        SET_ALL_VEHICLE_GENERATORS_ACTIVE_IN_AREA = 31,
        SET_BLOCKING_OF_NON_TEMPORARY_EVENTS = 32,
        SET_CREATE_RANDOM_COPS = 33,
        SET_DISTANT_CARS_ENABLED = 34,
        SET_ENTITY_COLLISION = 35,
        SET_GARBAGE_TRUCKS = 36,
        SET_NUMBER_OF_PARKED_VEHICLES = 37,
        SET_PARKED_VEHICLE_DENSITY_MULTIPLIER_THIS_FRAME = 38,
        SET_PARTICLE_FX_LOOPED_EVOLUTION = 39,
        SET_PARTICLE_FX_NON_LOOPED_COLOUR = 40,
        SET_PED_AMMO = 41,
        SET_PED_CAN_RAGDOLL_FROM_PLAYER_IMPACT = 42,
        SET_PED_COMBAT_ABILITY = 43,
        SET_PED_COMBAT_ATTRIBUTES = 44,
        SET_PED_COMBAT_MOVEMENT = 45,
        SET_PED_COMPONENT_VARIATION = 46,
        SET_PED_DEFAULT_COMPONENT_VARIATION = 47,
        SET_PED_DENSITY_MULTIPLIER_THIS_FRAME = 48,
        SET_PED_FLEE_ATTRIBUTES = 49,
        SET_PED_MOVEMENT_CLIPSET = 50,
        SET_PED_MOVE_ANIMS_BLEND_OUT = 51,
        SET_PED_NON_CREATION_AREA = 52,
        SET_PED_PATHS_IN_AREA = 53,
        SET_PED_POPULATION_BUDGET = 54,
        SET_PED_RAGDOLL_ON_COLLISION = 55,
        SET_PED_RANDOM_COMPONENT_VARIATION = 56,
        SET_PED_TO_RAGDOLL = 57,
        SET_PED_TO_RAGDOLL_ON_COLLISION = 58,
        SET_PLAYER_MELEE_WEAPON_DEFENSE_MODIFIER = 59,
        SET_PLAYER_VEHICLE_DAMAGE_MODIFIER = 60,
        SET_PLAYER_VEHICLE_DEFENSE_MODIFIER = 61,
        SET_PLAYER_WEAPON_DEFENSE_MODIFIER = 62,
        SET_POLICE_IGNORE_PLAYER = 63,
        SET_RANDOM_BOATS = 64,
        SET_RANDOM_EVENT_FLAG = 65,
        SET_RANDOM_TRAINS = 66,
        SET_RANDOM_VEHICLE_DENSITY_MULTIPLIER_THIS_FRAME = 67,
        SET_RELATIONSHIP_BETWEEN_GROUPS = 68,
        SET_SCENARIO_GROUP_ENABLED = 69,
        SET_SCENARIO_PED_DENSITY_MULTIPLIER_THIS_FRAME = 70,
        SET_SEQUENCE_TO_REPEAT = 71,
        SET_TIMECYCLE_MODIFIER = 72,
        SET_TIMECYCLE_MODIFIER_STRENGTH = 73,
        SET_VEHICLE_DENSITY_MULTIPLIER_THIS_FRAME = 74,
        SET_VEHICLE_GRAVITY = 75,
        SET_VEHICLE_POPULATION_BUDGET = 76,
        SET_VEHICLE_REDUCE_GRIP = 77,
        SET_VEHICLE_TYRE_BURST = 78,
        SET_WEATHER_TYPE_NOW_PERSIST = 79,
        SET_ZONE_ENABLED = 80,
        SHOOT_SINGLE_BULLET_BETWEEN_COORDS = 81,
        SMASH_VEHICLE_WINDOW = 82,
        START_ENTITY_FIRE = 83,
        START_PARTICLE_FX_LOOPED_ON_ENTITY = 84,
        START_PARTICLE_FX_NON_LOOPED_AT_COORD = 85,
        START_PARTICLE_FX_NON_LOOPED_ON_ENTITY = 86,
        START_PARTICLE_FX_NON_LOOPED_ON_PED_BONE = 87,
        STAT_GET_INT = 88,
        STAT_SET_INT = 89,
        STOP_ALARM = 90,
        STOP_ENTITY_FIRE = 91,
        SUPPRESS_AGITATION_EVENTS_NEXT_FRAME = 92,
        SUPPRESS_SHOCKING_EVENTS_NEXT_FRAME = 93,
        TASK_COMBAT_PED_TIMED = 94,
        TASK_LEAVE_VEHICLE = 95,
        TASK_PERFORM_SEQUENCE = 96,
        TASK_SET_BLOCKING_OF_NON_TEMPORARY_EVENTS = 97,
        TERMINATE_ALL_SCRIPTS_WITH_THIS_NAME = 98,
        USE_PARTICLE_FX_ASSET = 99,
    }
}
