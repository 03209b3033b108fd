namespace obletec.Pdf.Common
{
    /// <summary>Writes the ZUGFeRD schema files embedded in this library (Resources/) into a folder.</summary>
    public static class ResourceExtractor
    {
        /// <summary>The name that every schema file starts with: .xsd, the three imported .xsd, .xslt and _codedb.xml.</summary>
        public const string ZugferdSchemaFileName = "ZUGFeRD2_EN16931";

        /// <summary>The folders written by this process: each is written once, so that later calls leave files alone that are being read.</summary>
        private static readonly HashSet<string> Extracted = new();

        public static void ExtractResources(string folder)
        {
            var path = Path.GetFullPath(folder);
            lock (Extracted)
            {
                if (Extracted.Contains(path))
                {
                    return;
                }
                Directory.CreateDirectory(folder);
                var assembly = typeof(ResourceExtractor).Assembly;
                foreach (var name in assembly.GetManifestResourceNames().Where(n => n.StartsWith(ZugferdSchemaFileName)))
                {
                    using var resource = assembly.GetManifestResourceStream(name)!;
                    using var file = File.Create(Path.Combine(folder, name));
                    resource.CopyTo(file);
                }
                Extracted.Add(path);
            }
        }
    }
}
