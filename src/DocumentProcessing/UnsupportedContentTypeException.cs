/*
 * Business error for a content type that no extractor accepts, carrying that type in its data
 * under ContentType.
 */
using Ixtetor.Vcp;

namespace Ixtetor.AIManagement.DocumentProcessing;

public class UnsupportedContentTypeException : BusinessException
{
    public UnsupportedContentTypeException(string contentType) 
        : base("AIManagement:UnsupportedContentType", $"Unsupported content type: {contentType}")
    {
        WithData("ContentType", contentType);
    }
}
