/*
 * Carries Imgur error details; Message reads as method, status name and text, for example "POST
 * BadRequest" followed by the error text.
 */
using System;
using System.Net;

namespace ImgurImageStorage.Imgur
{
    public class ImgurException : Exception
    {
        public ImgurException(string message) : base(message)
        {
        }

        public override string Message => $"{Method} {HttpStatusCode} {base.Message}";

        public HttpStatusCode HttpStatusCode { get; set; }

        public string Request { get; set; }

        public string Method { get; set; }
    }
}
