// Stand-in for the Unibase platform's BaseApiController, which can't be had. Sign-in is the platform's
// and is not rebuilt: the caller is read from the request headers UserId, SessionId, PhotoUrl and TenantId.
using Microsoft.AspNetCore.Mvc;
using Unibase.Platform.Data;

namespace Unibase.Platform.Apis
{
    public abstract class BaseApiController : ControllerBase
    {
        /// <summary>
        /// Gets the identity of the caller from the request headers.
        /// </summary>
        protected Task<Identity> GetIdentityAsync()
        {
            var headers = Request.Headers;
            long.TryParse(headers["UserId"], out var userId);
            long.TryParse(headers["TenantId"], out var tenantId);
            return Task.FromResult(new Identity()
            {
                UserId = userId,
                SessionId = headers["SessionId"],
                PhotoUrl = headers["PhotoUrl"],
                TenantId = tenantId
            });
        }
    }
}
