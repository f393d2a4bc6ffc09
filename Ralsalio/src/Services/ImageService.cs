/*
 * Stores and fetches images in Azure Blob Storage, keeping profile images and conversation images
 * in separate containers. Each operation builds a container reference from the configured
 * connection string through GetContainer. Uploads create the container if needed, write the stream
 * under a fresh random ten-character name and return that name. The remove, get and path methods
 * later take that name as their key. Listing pages through the profile container by continuation
 * token.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Ralsalio.Services.Logging;

namespace Ralsalio.Services
{
    public class ImageService
    {

        private static readonly RandomNumberGenerator random = RandomNumberGenerator.Create();

        /// <summary>
        /// Parses the connection string on every call, but the container reference is built
        /// locally, so errors surface only when the container is first used.
        /// </summary>
        private static CloudBlobContainer GetContainer(string containerName)
        {
            var storageAccount = CreateStorageAccountFromConnectionString(
                Constants.StorageConnectionString);
            return storageAccount.CreateCloudBlobClient().GetContainerReference(containerName);
        }

        public static CloudStorageAccount CreateStorageAccountFromConnectionString(string storageConnectionString)
        {
            // Both catches rethrow with a bare throw, which keeps the original stack, and the
            // ArgumentException path first blocks on Console.ReadLine.
            try
            {
                return CloudStorageAccount.Parse(storageConnectionString);
            }
            catch (FormatException)
            {
                Console.WriteLine("Invalid storage account information provided. Please confirm the AccountName and AccountKey are valid in the app.config file - then restart the application.");
                throw;
            }
            catch (ArgumentException)
            {
                Console.WriteLine("Invalid storage account information provided. Please confirm the AccountName and AccountKey are valid in the app.config file - then restart the sample.");
                Console.ReadLine();
                throw;
            }
        }

        public static async Task<string> UploadProfileImage(Stream image)
        {
            var container = GetContainer("profileimages");
            try
            {
                // A StorageException is only logged, so the upload below still runs and throws by
                // itself if the container is unusable.
                await container.CreateIfNotExistsAsync();
            }
            catch (StorageException ex)
            {
                ErrorLoggingService.LogError(ex);
            }
            var blobname = RandomString(10);
            var blockBlob = container.GetBlockBlobReference(blobname);

            await blockBlob.UploadFromStreamAsync(image);

            return blobname;
        }

        private static string RandomString(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            // Rejection sampling keeps characters uniform: 256 % 36 is 4, so limit is 252 and
            // bytes 252 to 255 are redrawn, leaving seven byte values per symbol.
            var limit = 256 - (256 % chars.Length);
            var result = new char[length];
            var buffer = new byte[1];
            for (var i = 0; i < length; i++)
            {
                do
                {
                    random.GetBytes(buffer);
                }
                while (buffer[0] >= limit);
                // For example byte 40 gives 40 % 36 = 4, which picks 'E'.
                result[i] = chars[buffer[0] % chars.Length];
            }
            return new string(result);
        }

        public static async Task<string> UploadMessageImage(Stream image)
        {
            var container = GetContainer("conversationimages");
            try
            {
                await container.CreateIfNotExistsAsync();
            }
            catch (StorageException ex)
            {
                ErrorLoggingService.LogError(ex);
            }

            var blobname = RandomString(10);
            var blockBlob = container.GetBlockBlobReference(blobname);

            await blockBlob.UploadFromStreamAsync(image);

            return blobname;
        }

        public static async Task<bool> RemoveProfileImage(string blobName)
        {
            // Returns true on every path, including an empty name and a missing container or blob,
            // so the result never says whether anything was deleted.
            if (string.IsNullOrEmpty(blobName)) return true;
            var container = GetContainer("profileimages");
            if (await container.ExistsAsync())
            {
                var blob = container.GetBlockBlobReference(blobName);
                await blob.DeleteIfExistsAsync();
                return true;
            }
            return true;
        }

        public static async Task<string[]> ListProfileImages()
        {
            var container = GetContainer("profileimages");
            var allBlobs = new List<string>();

            // A null token asks for the first page, and the loop stops once the service returns no
            // further token.
            BlobContinuationToken continuationToken = null;
            do
            {
                var response = await container.ListBlobsSegmentedAsync(continuationToken);
                if (response.Results.Count() > 0)
                {
                    var names = response.Results.Cast<CloudBlockBlob>().Select(b => b.Name);
                    allBlobs.AddRange(names);
                }
                continuationToken = response.ContinuationToken;
            }
            while (continuationToken != null);

            return allBlobs.ToArray();
        }

        public static async Task<byte[]> GetProfileImage(string name)
        {
            var container = GetContainer("profileimages");

            var blob = container.GetBlobReference(name);
            if (await blob.ExistsAsync())
            {
                // Attributes are fetched first so Properties.Length holds the blob's size for
                // sizing the buffer; the null returned below means no such blob exists.
                await blob.FetchAttributesAsync();
                byte[] blobBytes = new byte[blob.Properties.Length];
                await blob.DownloadToByteArrayAsync(blobBytes, 0);
                return blobBytes;
            }

            return null;
        }

        public static string GetProfileImagePath(string name)
        {
            // The name is appended to the prefix as is, with no separator added.
            return Constants.ProfileImagePath + name;
        }

        public static string GetConversationImagePath(string name)
        {
            return Constants.ConversationImagePath + name;
        }
    }
}
