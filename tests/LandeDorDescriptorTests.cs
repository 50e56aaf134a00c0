/*
 * Checks that the descriptor registered for LandeDorV103 gives the node the icon texture named
 * "save@32x". The working directory is moved to the repository's root for the test and restored in
 * finally, because it is shared by the whole process.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Bolt;
using Ludiq;
using Xunit;
using ZENRERIX;

namespace Tests
{
    public class LandeDorDescriptorTests
    {
        [Fact]
        public void TheDescriptorGivesTheNodeItsIcon()
        {
            string folder = Directory.GetCurrentDirectory();
            // Unity's editor loads assets from the project's root, here the repository's.
            Directory.SetCurrentDirectory(Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../..")));
            try
            {
                // Single fails unless exactly one type's DescriptorAttribute names LandeDorV103.
                Type type = typeof(LandeDorDescriptor).Assembly.GetTypes()
                    .Single(candidate => candidate.GetCustomAttribute<DescriptorAttribute>()?.type == typeof(LandeDorV103));
                var descriptor = (UnitDescriptor<LandeDorV103>)Activator.CreateInstance(type, new LandeDorV103());

                Assert.Equal("save@32x", descriptor.Icon().texture.name);
            }
            finally
            {
                Directory.SetCurrentDirectory(folder);
            }
        }
    }
}
