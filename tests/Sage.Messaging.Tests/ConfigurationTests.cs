/*
 * Checks MessagingConfigLocator: the TargetFactories.xml file under the version folder and the
 * routing catalog folder exist, factories are created by name, and types listed in a
 * SupportedProxies configuration file are created.
 */
using System;
using System.IO;
using Xunit;

namespace Sage.Messaging.Tests
{
	public class ConfigurationTests
	{
		[Fact]
		public void LocatorFindsFoldersAndTargetFactories()
		{
			Assert.True(File.Exists(Path.Combine(Path.Combine(MessagingConfigLocator.VersionFolderPath, "TargetFactories"), "TargetFactories.xml")));
			Assert.True(Directory.Exists(MessagingConfigLocator.RoutingCatalogFoldersPath));

			Assert.Equal("DefaultManagedTargetFactory", MessagingConfigLocator.CreateMessageTargetFactory("DefaultManagedTargetFactory").GetType().Name);
			// An unknown factory name yields null rather than an exception.
			Assert.Null(MessagingConfigLocator.CreateMessageTargetFactory("NoSuchFactory"));
		}

		[Fact]
		public void SupportedProxiesListedInConfigurationAreCreated()
		{
			// Writes a configuration file that lists TestProxy as implementing
			// ISupportMessageBoardProxy; the returned path is deleted in finally so the listing
			// does not outlive the test.
			string file = TestCatalog.WriteConfiguration("SupportedProxies", "ISupportMessageBoardProxy", typeof(TestProxy));
			try
			{
				ISupportMessageBoardProxy[] proxies = MessagingConfigLocator.GetSupportedMessageBoardProxies();
				Assert.IsType<TestProxy>(Assert.Single(proxies));
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
