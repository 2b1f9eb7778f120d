/*
 * Tests MessageResponseCollection and the response types it builds from MessageResponses XML:
 * lookup by target id, the split into successes and errors, nested errors, the formatted error
 * text, and writing back to XML. Also covers replacing an ErrorResponse's XML and the parse errors
 * raised for ill-formed responses.
 */
using System;
using Xunit;

namespace Sage.Messaging.Tests
{
	public class ResponseTests
	{
		/// <summary>
		/// One success with three params, one of them with an escaped value and one with an
		/// ampersand in its name, and one failure whose Errors element has Code 5 and two nested
		/// Error elements, one of them with Code 0.
		/// </summary>
		private const string Responses = "<MessageResponses>" +
			"<MessageResponse TargetId='ok' Status='succeeded'><ReturnParams><ReturnParam Name='Total' Type='System.Int32'>42</ReturnParam><ReturnParam Name='Note' Type='System.String'>A &amp; &lt;B&gt;</ReturnParam><ReturnParam Name='Q &amp; A' Type='System.String'>yes</ReturnParam></ReturnParams></MessageResponse>" +
			"<MessageResponse TargetId='bad' Status='failed'><Errors Code='5' Message='outer'><Error TargetId='part' Code='6' Message='first'/><Error Code='0' Message='second'/></Errors></MessageResponse>" +
			"</MessageResponses>";

		[Fact]
		public void ResponsesAreParsedFoundAndWritten()
		{
			MessageResponseCollection collection = new MessageResponseCollection(Responses);
			IMessageResponses responses = collection;

			Assert.Equal(2, responses.Count);
			Assert.False(responses.Find("ok").IsError);
			Assert.Equal("42", responses.Successes.Find("ok").ReturnParams.Find("Total").Value);
			// The escaped name 'Q &amp; A' is looked up by its plain text.
			Assert.Equal("yes", responses.Successes.Find("ok").ReturnParams.Find("Q & A").Value);
			IErrorResponse error = responses.Errors.Find("bad");
			Assert.Equal(5, error.Code);
			Assert.Equal(2, error.Errors.Count);
			// Trace: a header, a blank line, then the failed target with its outer Code 5 and
			// message. Each nested error follows, tab-indented; the one with Code 0 is written
			// without a code part, and the nested TargetId does not appear. The successful target
			// is not listed.
			Assert.Equal("The following message targets returned errors:\r\n\r\nTarget Id: bad with Code: 5 has message: outer\r\n\tCode: 6 has message: first\r\n\thas message: second\r\n",
				collection.FormattedErrorString);
			Assert.Throws<MessageResponseErrorException>(delegate { responses.ThrowExceptionIfErrorExists(); });

			// Writing out and reparsing keeps the values and the order of nested errors; Item(1)
			// is the second one.
			IMessageResponses reread = new MessageResponseCollection(responses.Xml);
			Assert.Equal("42", reread.Successes.Find("ok").ReturnParams.Find("Total").Value);
			Assert.Equal("second", reread.Errors.Find("bad").Errors.Item(1).Message);
			// After the round trip, Value holds the still-escaped text, while Text on a new
			// ReturnParam gives the plain form, so the two differ when a param contains markup
			// characters.
			Assert.Equal("A &amp; &lt;B&gt;", reread.Successes.Find("ok").ReturnParams.Find("Note").Value);
			Assert.Equal("A & <B>", new ReturnParam("Note", "A & <B>", "System.String").Text);
			Assert.Equal("first", reread.Errors.Find("bad").Errors.Find("part").Message);

			// An empty collection has no errors, and Find returns null instead of throwing.
			IMessageResponses none = new MessageResponseCollection();
			Assert.Equal(0, none.Errors.Count);
			Assert.Null(none.Successes.Find("ok"));

			// Assigning Xml replaces both earlier responses, so the count becomes 1.
			collection.Xml = "<MessageResponses><MessageResponse TargetId='new' Status='succeeded'/></MessageResponses>";
			Assert.Equal(1, collection.Count);
		}

		[Fact]
		public void SettingErrorXmlReplacesMessageAndNestedErrors()
		{
			const string nested = "<MessageResponse TargetId='t' Status='failed'><Errors Code='1' Message='outer'><Error Code='2' Message='inner'/></Errors></MessageResponse>";
			ErrorResponse error = new ErrorResponse("t", new Exception("old"));
			Assert.Contains("old", error.Xml);

			// Setting the same nested XML twice leaves one nested error, not two. The plain Error
			// that follows clears the nested errors, and its message replaces the old one.
			error.Xml = nested;
			error.Xml = nested;
			Assert.Equal(1, error.Errors.Count);
			error.Xml = "<MessageResponse TargetId='t' Status='failed'><Error Code='3' Message='plain'/></MessageResponse>";
			Assert.Equal(0, error.Errors.Count);
			Assert.Contains("plain", error.Xml);
		}

		[Fact]
		public void IllFormedResponsesAreRefused()
		{
			// Each XML lacks something: a TargetId, a Status, a Status of succeeded or failed, or
			// an error element for a failure.
			Assert.Throws<MessageResponseParseException>(delegate { MessageResponse.Create("t", "<MessageResponse Status='succeeded'/>"); });
			Assert.Throws<MessageResponseParseException>(delegate { MessageResponse.Create("t", "<MessageResponse TargetId='t'/>"); });
			Assert.Throws<MessageResponseParseException>(delegate { MessageResponse.Create("t", "<MessageResponse TargetId='t' Status='maybe'/>"); });
			Assert.Throws<MessageResponseParseException>(delegate { MessageResponse.Create("t", "<MessageResponse TargetId='t' Status='failed'/>"); });
			Assert.Throws<MessageResponseParseException>(delegate { new ReturnParam().Xml = "<Other/>"; });
			// U+0007 cannot appear in XML 1.0, so reading Text for it throws a parse exception.
			Assert.Throws<MessageResponseParseException>(delegate { string text = new ReturnParam("Bell", "\u0007", "System.String").Text; });
		}
	}
}
