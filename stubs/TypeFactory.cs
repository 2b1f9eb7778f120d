// Stand-in for the maker's framework: Sage.Activation.TypeReader, TypeFactory and
// TypeFactoryReader, which read the <Implements interface='...'><TypeInstance .../></Implements>
// configuration files and create the types they list.
using System;
using System.Collections;
using System.Reflection;
using System.Xml.XPath;

namespace Sage.Activation
{
	public class TypeReader
	{
		private XPathNavigator _navigator;

		public TypeReader(XPathNavigator navigator)
		{
			_navigator = navigator;
		}

		internal XPathNavigator Navigator
		{
			get
			{
				return _navigator;
			}
		}
	}

	public class TypeFactory
	{
		private TypeReader _reader;

		public TypeFactory(TypeReader reader)
		{
			_reader = reader;
		}

		/// <summary>
		/// Creates the type of the TypeInstance element that the reader stands on.
		/// </summary>
		public object GetLocalObject()
		{
			return CreateInstance(_reader.Navigator);
		}

		/// <summary>
		/// Creates the type of the TypeInstance element with the given TypeLookup.
		/// </summary>
		public object GetLocalObject(string typeLookup)
		{
			XPathNodeIterator iter = _reader.Navigator.Select(
				String.Format("descendant-or-self::TypeInstance[@TypeLookup='{0}']", typeLookup));

			if (!iter.MoveNext())
			{
				return null;
			}

			return CreateInstance(iter.Current);
		}

		private static object CreateInstance(XPathNavigator typeInstance)
		{
			Assembly assembly = AssemblyLoader.Load(typeInstance.GetAttribute("Assembly", ""), null);
			Type type = assembly.GetType(typeInstance.GetAttribute("Type", ""), true);

			return Activator.CreateInstance(type, true);
		}
	}

	public class TypeFactoryReader
	{
		private XPathDocument _document;

		public TypeFactoryReader(string xmlFile)
		{
			_document = new XPathDocument(xmlFile);
		}

		public TypeFactory[] GetInterfaceImplementors(string interfaceName)
		{
			ArrayList factories = new ArrayList();
			XPathNodeIterator iter = _document.CreateNavigator().Select(
				String.Format("//Implements[@interface='{0}']/TypeInstance", interfaceName));

			while (iter.MoveNext())
			{
				factories.Add(new TypeFactory(new TypeReader(iter.Current.Clone())));
			}

			return (TypeFactory[]) factories.ToArray(typeof(TypeFactory));
		}
	}
}
