/*
 * Holds discovery filter preferences: diet, gender and orientation flags, age and distance ranges,
 * test-user visibility, and unit choice. By default, vegans and vegetarians are shown, ages run
 * from 18 to 99 and distances from 0 to 160, and every gender and orientation flag is off.
 */
using System;
namespace Ralsalio.Models
{
    public class Setting : IEquatable<Setting>
    {
        public bool ShowVegans { get; set; } = true;
        public bool ShowVegetarians { get; set; } = true;
        public bool ShowGenderMale { get; set; }
        public bool ShowGenderFemale { get; set; }
        public bool ShowGenderOther { get; set; }
        public int MinAge { get; set; } = 18;
        public int MaxAge { get; set; } = 99;
        public bool ShowGayOrienatation { get; set; }
        public bool ShowStraightOrientation { get; set; }
        public bool ShowLesbianOrienatation { get; set; }
        public bool ShowBiOrientation { get; set; }
        public bool ShowOtherOrienation { get; set; }
        public int MinDistance { get; set; }
        public int MaxDistance { get; set; } = 160;
        /// <summary>
        /// A public field rather than a property.
        /// </summary>
        public bool ShowTestUsers;
        public bool IsMetricSystemUsed { get; set; }

        /// <summary>
        /// Compares fourteen filter values. ShowTestUsers and IsMetricSystemUsed are ignored, so
        /// two settings that differ only in those count as equal. A null argument throws, because
        /// other is dereferenced without a check.
        /// </summary>
        public bool Equals(Setting other)
        {
            return other.ShowVegans == ShowVegans &&
                other.ShowVegetarians == ShowVegetarians &&
                other.ShowGenderMale == ShowGenderMale &&
                other.ShowGenderFemale == ShowGenderFemale &&
                other.ShowGenderOther == ShowGenderOther &&
                other.MinAge == MinAge &&
                other.MaxAge == MaxAge &&
                other.MaxDistance == MaxDistance &&
                other.MinDistance == MinDistance &&
                other.ShowOtherOrienation == ShowOtherOrienation &&
                other.ShowGayOrienatation == ShowGayOrienatation &&
                other.ShowLesbianOrienatation == ShowLesbianOrienatation &&
                other.ShowStraightOrientation == ShowStraightOrientation &&
                other.ShowBiOrientation == ShowBiOrientation;
        }
    }
}
