using System;
using System.Linq;
using System.Reflection;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Helpers
{
	/// <summary>
	/// Marks a settings page as the editor of one kind of entry.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class EditorForTypeDescriptorAttribute : Attribute
	{
		public EditorForTypeDescriptorAttribute(Type descriptorType)
		{
			this.DescriptorType = descriptorType;
		}

		public Type DescriptorType { get; }
	}

	public interface ISettingsViewFactory
	{
		Widget Create(IConnectionTypeDescriptor descriptor, Connection connection);
	}

	/// <summary>
	/// Finds the settings page of a kind of entry among the classes marked with
	/// EditorForTypeDescriptor, and builds it for an entry.
	/// </summary>
	public static class SettingsViewFactories
	{
		public static ISettingsViewFactory SettingsView { get; } = new AttributeSettingsViewFactory();

		private class AttributeSettingsViewFactory : ISettingsViewFactory
		{
			public Widget Create(IConnectionTypeDescriptor descriptor, Connection connection)
			{
				if (descriptor == null)
				{
					return null;
				}
				Type editor = Assembly.GetExecutingAssembly().GetTypes().FirstOrDefault(t => t.GetCustomAttribute<EditorForTypeDescriptorAttribute>()?.DescriptorType == descriptor.GetType());
				return editor == null ? null : (Widget)Activator.CreateInstance(editor, connection);
			}
		}
	}
}
