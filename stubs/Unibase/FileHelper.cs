// Stand-in for the Unibase platform's file helper, which can't be had: saves uploads under the web root.
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace Unibase.Core.Helpers
{
    public interface IFileHelper
    {
        /// <summary>
        /// Saves the file of the tenant and returns its virtual path.
        /// </summary>
        Task<string> SaveFileAsync(long tenantId, IFormFile file);
    }

    public class FileHelper : IFileHelper
    {
        private readonly IWebHostEnvironment _environment = null;

        public FileHelper(IWebHostEnvironment environment)
        {
            _environment = environment;
        }

        /// <summary>
        /// Writes the file at uploads/{tenantId}/ under a new unique name that keeps its extension.
        /// </summary>
        public async Task<string> SaveFileAsync(long tenantId, IFormFile file)
        {
            var virtualPath = $"/uploads/{tenantId}/{Guid.NewGuid()}{Path.GetExtension(file.FileName)}";
            var path = _environment.WebRootPath + virtualPath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using var stream = File.Create(path);
            await file.CopyToAsync(stream);
            return virtualPath;
        }
    }
}
