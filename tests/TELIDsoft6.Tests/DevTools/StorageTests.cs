/*
 * Saves a small public-field class to XML and loads it back, then checks that missing files and
 * folders give false, null or empty results instead of exceptions.
 */
using System.IO;
using caltatra.DevTools;
using caltatra.DevTools.Serializer;
using Xunit;
using File = caltatra.DevTools.File;

namespace TELIDsoft6.Tests.DevTools
{
    public class StorageTests
    {
        public class Sample
        {
            public string Name;
            public int Count;
        }

        [Fact]
        public void Xml_SaveAndLoad_RoundTrip()
        {
            // The path runs through a "sub" level below the new folder, so the save must succeed
            // even though the test never creates that directory itself.
            string path = TestFolders.NewFolder() + "sub" + Path.DirectorySeparatorChar + "sample.xml";

            Assert.True(XML.SaveToXML(path, new Sample { Name = "TELID", Count = 3 }));
            Assert.True(XML.LoadFromXML(path, out Sample loaded));
            Assert.Equal("TELID", loaded.Name);
            Assert.Equal(3, loaded.Count);
            // A missing file gives false and leaves the out value null.
            Assert.False(XML.LoadFromXML(path + ".missing", out Sample missing));
            Assert.Null(missing);
        }

        [Fact]
        public void MissingDatabankFolder_GivesNoNames()
        {
            string databank = TestFolders.NewFolder() + "Databank" + Path.DirectorySeparatorChar;

            // The Databank folder is never created, so both listings must come back empty.
            Assert.Empty(Folder.GetDirectoryNames(databank));
            Assert.Empty(File.GetFileNames(databank + "TELID_4711", "*.xml*", false));
        }
    }
}
