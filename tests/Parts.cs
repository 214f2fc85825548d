/*
 * Lists the part names and creates a part object for a name by reflection; All wraps each name in
 * a one-element array for xUnit's MemberData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AT89Devices;

namespace Tests
{
    /// <summary>The part classes in the build, as the studio creates them by name.</summary>
    public static class Parts
    {
        public static readonly string[] Names =
        {
            "AT89S51", "AT89S52", "AT89LP51", "AT89LP52", "AT89LP213", "AT89LP428", "AT89LP828",
            "AT89LP2052", "AT89LP4052", "AT89LP6440", "AT89LP51ED2", "AT89LP51RD2", "AT89LP214", "AT89LP216", "AT89LP3240",
            "AT89LP51CC01", "AT89LP51CC03", "AT89LP51IC2", "AT89LP51ID2", "AT89LP51RB2", "AT89LP51RC2",
        };

        public static IEnumerable<object[]> All => Names.Select(name => new object[] { name });

        public static AT89LPCoreOcd Create(string name)
        {
            // The type is looked up as AT89Devices.<name> in the assembly that defines
            // AT89LPCoreOcd; with throwOnError set, an unknown name throws instead of returning
            // null.
            return (AT89LPCoreOcd)Activator.CreateInstance(typeof(AT89LPCoreOcd).Assembly.GetType("AT89Devices." + name, true));
        }
    }
}
