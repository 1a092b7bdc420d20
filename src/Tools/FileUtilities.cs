/*
 * Saves an incoming stream in a per-user application-data folder under a GUID-based unique name,
 * and deletes files by path.
 */
namespace Allanor.RecoveryTool.Tools
{
    public static class FileUtilities
    {
        public static async Task<string> SaveAndGetUniqueNamedFilePathAsync(Stream stream, string? prefix, string extension)
        {
            string fileName;

            try
            {
                string appPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string sysDataPath = Path.Combine(appPath, "Allanor", "Recovery", prefix??"");

                Directory.CreateDirectory(sysDataPath);

                // Example: prefix "fw" and extension "bin" give "fw_<guid>.bin" inside
                // Allanor\Recovery\fw; a null prefix gives "_<guid>.bin" directly in Recovery.
                string baseName = string.Format((prefix??""), []) + "_" + string.Format(@$"{Guid.NewGuid()}.{extension}");
                fileName = Path.Combine(sysDataPath, baseName);

                // Créer et écrire dans le fichier
                using (var fileStream = File.Create(fileName))
                {
                    // Copies from the stream's current position to its end.
                    await stream.CopyToAsync(fileStream);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Cannot save a temporary file, error: {ex.Message}");
                // An empty path is the only failure signal, so callers must check for it before
                // using the result.
                fileName = "";
            }
            return fileName;
        }
        public static void RemoveFile(string filePath)
        {
            // A missing file is ignored, so removing the same path twice does nothing the second
            // time.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }
    }
}
