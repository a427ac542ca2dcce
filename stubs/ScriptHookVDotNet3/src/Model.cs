// Stands in for GTA V's .NET script hook (v3 API): models. A model is its hash; its class (car,
// bike, boat, helicopter, plane, human or animal) is read from the value ranges of this
// stand-in's VehicleHash and PedHash (see Enums.cs). Any other non-zero hash is a valid model of
// no known class, as the game knows models this stand-in does not list.
using GTA.Math;

namespace GTA
{
    public struct Model
    {
        public Model(int hash) { Hash = hash; }
        public Model(uint hash) { Hash = unchecked((int)hash); }
        public Model(string name) : this(Game.GenerateHash(name)) { }
        public Model(VehicleHash hash) : this((uint)hash) { }
        public Model(PedHash hash) : this((uint)hash) { }

        public int Hash { get; }

        private uint Range => unchecked((uint)Hash) >> 16;

        public bool IsValid => Hash != 0;
        public bool IsVehicle => Range >= VehicleClassRange.Car && Range <= VehicleClassRange.Plane;
        public bool IsCar => Range == VehicleClassRange.Car;
        public bool IsBike => Range == VehicleClassRange.Bike;
        public bool IsBoat => Range == VehicleClassRange.Boat;
        public bool IsHelicopter => Range == VehicleClassRange.Helicopter;
        public bool IsPlane => Range == VehicleClassRange.Plane;
        public bool IsPed => Range == VehicleClassRange.HumanPed || Range == VehicleClassRange.AnimalPed;
        public bool IsHumanPed => Range != VehicleClassRange.AnimalPed;

        /// <summary>The game streams a valid model within the timeout.</summary>
        public bool Request(int timeout) => IsValid;

        public void MarkAsNoLongerNeeded() { }

        /// <summary>Corners of the model's box, min then max.</summary>
        public (Vector3 rearBottomLeft, Vector3 frontTopRight) Dimensions
        {
            get
            {
                Vector3 size = IsVehicle ? new Vector3(2f, 5f, 1.5f) : IsPed ? new Vector3(0.6f, 0.6f, 1.8f) : new Vector3(2.5f, 6f, 2.6f);
                return (size * -0.5f, size * 0.5f);
            }
        }

        public void GetDimensions(out Vector3 minimum, out Vector3 maximum)
        {
            (minimum, maximum) = Dimensions;
        }

        public static implicit operator Model(string name) => new Model(name);
        public static implicit operator Model(VehicleHash hash) => new Model(hash);
        public static implicit operator Model(PedHash hash) => new Model(hash);
        public static bool operator ==(Model a, Model b) => a.Hash == b.Hash;
        public static bool operator !=(Model a, Model b) => a.Hash != b.Hash;
        public override bool Equals(object obj) => obj is Model m && m.Hash == Hash;
        public override int GetHashCode() => Hash;
        public override string ToString() => "0x" + unchecked((uint)Hash).ToString("X8");
    }
}
