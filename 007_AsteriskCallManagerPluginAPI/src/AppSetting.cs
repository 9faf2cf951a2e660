/*
 * Base for a settings object that stores itself as XML in a file under the application data
 * folder, encrypted with a key taken from the machine name. SaveToDiskAsync reports failure
 * through a Result instead of throwing. LoadSettingAsync falls back to a new default instance
 * whenever reading, decrypting or parsing fails.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace AsteriskCallManagerPluginAPI
{
    public abstract class AppSetting : ObservableObject, IAppSetting
    {
        [XmlIgnore]
        public abstract string FileName { get; }

        [XmlIgnore]
        public string FullPath => Path.Combine(AsteriskCallManagerGui.AppDataPath, FileName); 

        protected static string GetEncryptionDecryptionKey()
        {
            return Environment.MachineName;
        }

        public async Task<Result> SaveToDiskAsync()
        {
            using var ms = new MemoryStream();

            try
            {
                // Using the runtime type serializes the derived class's own public properties,
                // while XmlIgnore keeps FileName and FullPath out of the file.
                var serializer = new XmlSerializer(this.GetType());

                serializer.Serialize(ms, this);

                // Serialize leaves the stream at its end; without rewinding, ReadToEndAsync would
                // return an empty string.
                ms.Seek(0, SeekOrigin.Begin);

                using var sr = new StreamReader(ms);

                var xmlStr = await sr.ReadToEndAsync();

                var encryptedData = Cryptography.EncryptStringAes(xmlStr, GetEncryptionDecryptionKey());

                Directory.CreateDirectory(Path.GetDirectoryName(FullPath));
                await using var sw = new StreamWriter(FullPath);
                await sw.WriteAsync(encryptedData);

                return new Result(true);
            }
            catch (Exception ex)
            {
                return new Result(ex);
            }
        }

        public static async Task<T> LoadSettingAsync<T>() where T : AppSetting, new()
        {
            // set an empty app setting.
            var emptySetting = new T();
           
            var serializer = new XmlSerializer(emptySetting.GetType());

            try
            {
                // A missing file throws here and lands in the catch, so a first run gets the
                // defaults.
                using var sr = new StreamReader(emptySetting.FullPath);

                var cipher = await sr.ReadToEndAsync();

                var plainText = Cryptography.DecryptStringAes(cipher, GetEncryptionDecryptionKey());

                using var ms = new MemoryStream(UTF8Encoding.UTF8.GetBytes(plainText));
                return serializer.Deserialize(ms) as T;
            }
            catch (Exception)
            {
                return emptySetting;
            }
        }
    }
}
