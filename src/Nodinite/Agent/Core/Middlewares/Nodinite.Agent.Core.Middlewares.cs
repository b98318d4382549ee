/*
 * Buffers each GET response in memory so its final bytes can be hashed before any of them reach
 * the client; other methods pass straight through untouched.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Nodinite.Agent.Core.Middlewares
{
    /// <summary>
    /// Tags each GET answered 200 with an ETag made from its body, and answers 304 with no body
    /// when the request's If-None-Match already holds that tag.
    /// </summary>
    public class ETagMiddleware
    {
        private readonly RequestDelegate _next;

        public ETagMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task InvokeAsync(HttpContext context)
        {
            if (!HttpMethods.IsGet(context.Request.Method))
            {
                await _next(context);
                return;
            }

            Stream originalBody = context.Response.Body;
            using var buffer = new MemoryStream();
            context.Response.Body = buffer;
            try
            {
                await _next(context);
            }
            finally
            {
                // Restored in finally so that an exception from later middleware still leaves the
                // real stream in place.
                context.Response.Body = originalBody;
            }

            if (context.Response.StatusCode == StatusCodes.Status200OK)
            {
                string etag = "\"" + Convert.ToBase64String(SHA256.HashData(buffer.ToArray())) + "\"";
                context.Response.Headers.ETag = etag;
                // This is a substring test on the joined header, so a tag that sits inside a list
                // of tags also matches.
                if (context.Request.Headers.IfNoneMatch.ToString().Contains(etag))
                {
                    context.Response.StatusCode = StatusCodes.Status304NotModified;
                    context.Response.ContentLength = 0;
                    return;
                }
            }

            // Writing left the buffer at its end; non-200 answers are copied through without an
            // ETag.
            buffer.Position = 0;
            await buffer.CopyToAsync(originalBody);
        }
    }

    public static class ETagMiddlewareExtensions
    {
        public static IApplicationBuilder UseETagger(this IApplicationBuilder app)
        {
            return app.UseMiddleware<ETagMiddleware>();
        }
    }
}
