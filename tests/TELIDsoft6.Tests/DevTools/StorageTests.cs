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
        public void Xml_SaveAndLoad_RoundTrip_AndNoOverwrite()
        {
            string path = TestFolders.NewFolder() + "sub" + Path.DirectorySeparatorChar + "sample.xml";

            Assert.True(XML.SaveToXML(path, new Sample { Name = "TELID", Count = 3 }));
            Assert.True(XML.LoadFromXML(path, out Sample loaded));
            Assert.Equal("TELID", loaded.Name);
            Assert.Equal(3, loaded.Count);

            Assert.False(XML.SaveToXML(path, new Sample(), false, out string error));
            Assert.NotEmpty(error);
            Assert.False(XML.LoadFromXML(path + ".missing", out Sample missing));
            Assert.Null(missing);
        }

        [Fact]
        public void SaveSettings_RoundTrip_UnderCaltatraSettings()
        {
            string sub = "TELIDsoft6Tests";

            Assert.True(XML.SaveSettings.Save(sub, new Sample { Name = "settings", Count = 7 }));
            Assert.True(XML.SaveSettings.Load(sub, out Sample loaded));
            Assert.Equal(7, loaded.Count);
            Assert.StartsWith(TestFolders.Root, Folder.SpecialFolders.CaltatraSettings);
        }

        [Fact]
        public void MissingDatabankFolder_GivesNoNames()
        {
            string databank = TestFolders.NewFolder() + "Databank" + Path.DirectorySeparatorChar;

            Assert.Empty(Folder.GetDirectoryNames(databank));
            Assert.Empty(File.GetFileNames(databank + "TELID_4711", "*.xml*", false));
        }

        [Fact]
        public void FolderAndFile_Helpers_OnATempFolder()
        {
            string root = TestFolders.NewFolder();
            Folder.Create(root + "a" + Path.DirectorySeparatorChar + "b");
            System.IO.File.WriteAllBytes(root + "one.xml", new byte[10]);
            System.IO.File.WriteAllBytes(root + "two.csv", new byte[5]);
            System.IO.File.WriteAllBytes(Path.Combine(root, "a", "b", "three.xml"), new byte[20]);

            Assert.True(Folder.Exists(root, "a"));
            Assert.False(Folder.Exists(root + "none"));
            Assert.Equal(new[] { "a" }, Folder.GetDirectoryNames(root));
            Assert.Equal(35, Folder.GetDirectorySize(root));
            Assert.Equal(new[] { "one.xml" }, File.GetFileNames(root, "*.xml"));
            Assert.Equal(2, File.GetFileNames(root, "*.xml", true).Count);
            Assert.Equal(2, File.GetFileNames(root, false).Count);
            Assert.Empty(File.GetFileNames(root + "none", false));
            Assert.True(File.Exists(root + "one.xml"));
            Assert.EndsWith(Path.DirectorySeparatorChar.ToString(), Folder.SpecialFolders.getCaltatraDocumentsFolder("TELIDsoft6Tests"));
        }
    }
}
