/*
 * A Web API formatter that reads a text/plain request body as a single string, for example so an
 * action can bind a raw string parameter.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;


public class StringInputFormatter : MediaTypeFormatter
{
	public StringInputFormatter()
	{
		SupportedMediaTypes.Add(new MediaTypeHeaderValue("text/plain"));
		SupportedEncodings.Add(Encoding.UTF8);
	}

	public override bool CanReadType(Type type)
	{
		return type == typeof(string);
	}

	public override bool CanWriteType(Type type)
	{
		// Input only; it never serializes responses.
		return false;
	}

	public override async Task<object> ReadFromStreamAsync(Type type, Stream stream, HttpContent content, IFormatterLogger formatterLogger)
	{
		// The body is always decoded as UTF-8, whatever charset the request declares.
		using (var streamReader = new StreamReader(stream, Encoding.UTF8))
		{
			return await streamReader.ReadToEndAsync();
		}
	}
}
