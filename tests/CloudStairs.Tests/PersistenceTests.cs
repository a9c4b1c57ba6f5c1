/*
 * Tests the XML persistence pieces on their own, without a container. Task templates exported and
 * signed by the client must import on an endpoint that trusts the client and be refused when
 * altered, signed by an untrusted author or not signed at all. Mappings and BusinessEventData must
 * survive a trip through XML, a read-only Mappings must refuse writes, and StepRunHostId
 * validation must report each missing part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CloudStairsEndPointCore.Domain.BusinessTasks.PersistenceModel;
using CloudStairsEndPointCore.Domain.BusinessTasks.Template;
using CloudStairsEndPointCore.Domain.DataMapping;
using TaltaRio.Domain.Services;
using TelviVio.Domain.TaskRuntime;
using TelviVio.InfrastructureServices;
using Xunit;

namespace CloudStairs.Tests
{
    public class PersistenceTests
    {
        [Fact]
        public void SignedExportImportsBackAndAlteredOrUntrustedXmlIsRefused()
        {
            var exportImport = new XmlExportImportService(new XmlSerializerService());
            var task = new TaskTemplate(new[] { TestAuthors.Step("s1", "SysEnvironment", "Command", "sort") }) { TaskTemplateId = "t1", Description = "sorts" };
            // The exporter signs as Client.
            var signed = exportImport.ExportToXml(task, TestAuthors.Signing(TestAuthors.Client));
            // The importing side signs as EndPoint and trusts only Client.
            var endpointSide = TestAuthors.Signing(TestAuthors.EndPoint, TestAuthors.Client);

            var imported = exportImport.ImportFromXml<TaskTemplate>(signed, endpointSide);
            Assert.Equal("sorts", imported.Description);
            Assert.Equal(task.Steps[0].EnvironmentRuntimeConfigXml, imported.Steps.Single().EnvironmentRuntimeConfigXml);

            // Changing signed content breaks the signature. Any exception type is accepted here.
            Assert.ThrowsAny<Exception>(() => exportImport.ImportFromXml<TaskTemplate>(signed.Replace("sorts", "shuffles"), endpointSide));
            var untrusted = exportImport.ExportToXml(task, TestAuthors.Signing(TestAuthors.Stranger));
            // A signature that is valid but made by an author outside the trust list is refused
            // specifically with UnauthorizedAccessException.
            Assert.Throws<UnauthorizedAccessException>(() => exportImport.ImportFromXml<TaskTemplate>(untrusted, endpointSide));
            // Plain serialized XML carries no signature and is refused as well.
            Assert.ThrowsAny<Exception>(() => exportImport.ImportFromXml<TaskTemplate>(new XmlSerializerService().Serialize(task), endpointSide));
        }

        [Fact]
        public void MappingsRoundTripThroughXmlAndReadOnlyMappingsRefuseWrites()
        {
            var serializer = new XmlSerializerService();
            var mappings = new Mappings { ["a"] = "1", ["b"] = "2" };
            var loaded = (Mappings)serializer.Deserialize(serializer.Serialize(mappings), typeof(Mappings));
            // Entries are compared as sorted "key=value" strings, so their order after loading
            // does not matter.
            Assert.Equal(new[] { "a=1", "b=2" }, loaded.Select(m => m.Key + "=" + m.Value).OrderBy(s => s));

            // Passing true makes the mappings read-only, and even overwriting an existing key
            // throws.
            var readOnly = new Mappings(new Dictionary<string, string> { { "a", "1" } }, true);
            Assert.Throws<InvalidOperationException>(() => readOnly["a"] = "2");
        }

        [Fact]
        public void BusinessEventDataRoundTripsThroughXml()
        {
            var xml = new BusinessEventData("Done", "a", "b").ToXmlString();
            var loaded = new BusinessEventData(xml);
            Assert.Equal("Done", loaded.EventName);
            Assert.Equal(new[] { "a", "b" }, loaded.EventData);
            // An event with no data round-trips to empty data.
            Assert.Empty(new BusinessEventData(new BusinessEventData("Done", new string[0]).ToXmlString()).EventData);
        }

        [Fact]
        public void StepRunHostWithoutEndPointOrLocalEnvironmentFailsValidation()
        {
            Assert.Empty(new StepRunHostId("ep", "local").Validate().ErrorMessages);
            // A null endpoint and an empty local environment are each reported, giving two errors.
            Assert.Equal(2, new StepRunHostId(null, "").Validate().ErrorMessages.Count);
        }
    }
}
