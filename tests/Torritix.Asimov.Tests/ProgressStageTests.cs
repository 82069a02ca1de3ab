/*
 * Checks that every ProgressStage value survives a DataContractSerializer round trip and is
 * written as its member name, not its number.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Torritix.Asimov.Update;
using Xunit;

namespace Torritix.Asimov.Tests
{
    public class ProgressStageTests
    {
        [Fact]
        public void EachStageGoesOverTheWireByItsEnumMemberName()
        {
            var serializer = new DataContractSerializer(typeof(ProgressStage));
            foreach (ProgressStage stage in Enum.GetValues(typeof(ProgressStage)))
            {
                var stream = new MemoryStream();
                serializer.WriteObject(stream, stage);
                // The element text must be the member name itself, so renaming a member changes
                // what goes on the wire.
                Assert.Contains($">{stage}</ProgressStage>", System.Text.Encoding.UTF8.GetString(stream.ToArray()));
                stream.Position = 0;
                Assert.Equal(stage, serializer.ReadObject(stream));
            }
        }
    }
}
