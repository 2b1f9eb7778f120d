/*
 * Tests MessageTypeDescriptor and MessageTypeDescriptorReader as a round trip: properties,
 * extended attributes and extended XML set on a descriptor are read back from its Xml, and XPath
 * selection walks the extended elements. Also checks that assigning Xml again resets the state,
 * and that a reserved name or a missing MessageId throws MessageTypeDescriptorParseException.
 */
using Sage.Messaging;
using Xunit;

namespace Sage.Messaging.Tests
{
	public class MessageTypeDescriptorTests
	{
		[Fact]
		public void DescriptorXmlIsReadBackAndSelected()
		{
			MessageTypeDescriptor mtd = new MessageTypeDescriptor("Order.Created");
			mtd.LastSender = "Shop";
			mtd["Region"] = "North";
			mtd.ExtendedXml = "<Item Sku='A1'>Apple</Item><Item Sku='B2'>Pear</Item>";

			MessageTypeDescriptorReader reader = new MessageTypeDescriptorReader(mtd.Xml);
			Assert.Equal("Order.Created", reader.MessageId);
			Assert.Equal("Shop", reader.LastSender);
			Assert.Equal("North", reader["Region"]);

			// //Item matches both elements of ExtendedXml in document order, so the iterator
			// yields Apple, then Pear, then false.
			IMessageTypeDescriptorIterator iter = reader.Select("//Item");
			Assert.True(iter.MoveNext());
			Assert.Equal("Apple", iter.Value);
			Assert.Equal("A1", iter.GetAttribute("Sku"));
			// OuterXml comes back with double quotes although ExtendedXml used single quotes, so
			// this check depends on the XML being written out again.
			Assert.Equal("<Item Sku=\"A1\">Apple</Item>", iter.OuterXml);
			Assert.True(iter.MoveNext());
			Assert.Equal("Pear", iter.InnerText);
			Assert.False(iter.MoveNext());
		}

		[Fact]
		public void ExtendedAttributesKeepTheirNameAndEscapeTheirValue()
		{
			MessageTypeDescriptor mtd = new MessageTypeDescriptor("A");
			mtd["CustomerName"] = "O'Brien & <Sons>";
			mtd["Empty"] = "";

			MessageTypeDescriptorReader reader = new MessageTypeDescriptorReader(mtd.Xml);
			// The XPath comparison sees the plain value, so the value was escaped on write and
			// decoded on parse, and the attribute name was kept as set.
			Assert.True(reader.Select("/MessageTypeDescriptor[@CustomerName=\"O'Brien & <Sons>\"]").MoveNext());
			// An attribute set to "" reads back as "", not null, unlike an attribute that is
			// absent (as with Old below).
			Assert.Equal("", reader["Empty"]);
		}

		[Fact]
		public void SettingXmlAgainReplacesTheExtendedAttributes()
		{
			MessageTypeDescriptor mtd = new MessageTypeDescriptor();
			mtd.Xml = "<MessageTypeDescriptor MessageId='A' LastSender='Shop' Region='North' Old='1'/>";
			// The second XML has no LastSender and no Old, and both come back null, so assigning
			// Xml replaces the earlier attributes instead of merging with them.
			mtd.Xml = "<MessageTypeDescriptor MessageId='B' Region='South'/>";

			Assert.Equal("South", mtd["Region"]);
			Assert.Null(mtd["Old"]);
			Assert.Null(mtd.LastSender);
		}

		[Fact]
		public void ReservedAttributeAndMissingMessageIdAreRefused()
		{
			MessageTypeDescriptor mtd = new MessageTypeDescriptor("A");
			// Originator is refused as an extended attribute name.
			Assert.Throws<MessageTypeDescriptorParseException>(delegate { mtd["Originator"] = "x"; });
			Assert.Throws<MessageTypeDescriptorParseException>(delegate { new MessageTypeDescriptorReader("<MessageTypeDescriptor Other='1'/>"); });
			Assert.Throws<MessageTypeDescriptorParseException>(delegate { new MessageTypeDescriptorReader("<Other MessageId='A'/>"); });
			// A descriptor with no MessageId is built without error and throws only when its Xml
			// is read.
			Assert.Throws<MessageTypeDescriptorParseException>(delegate { string xml = new MessageTypeDescriptor().Xml; });
		}
	}
}
