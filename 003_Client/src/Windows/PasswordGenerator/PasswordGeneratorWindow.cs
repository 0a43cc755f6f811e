using System;
using System.Collections.Generic;
using Client.Helpers;
using Client.Views.PasswordGenerator;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Windows.PasswordGenerator
{
	/// <summary>
	/// Modal password generator: a mode combo switches between the four mode views, Generate fills the
	/// result entry from the visible view's settings, Copy puts the result on the clipboard. Opened
	/// with returnPassword, it has OK/Cancel and OK responds Accept with the result in Password;
	/// otherwise it only has Close. Whatever the response, the last settings are saved to the options.
	/// </summary>
	public class PasswordGeneratorWindow : BaseModalDialog
	{
#pragma warning disable 0649
		[Builder.Object] private readonly ComboBox cbMode;
		[Builder.Object] private readonly Stack modeStack;
		[Builder.Object] private readonly Entry txtPassword;
		[Builder.Object] private readonly Button butOk;
		[Builder.Object] private readonly Button butCancel;
#pragma warning restore 0649

		private readonly Dictionary<PasswordGeneratorMode, PasswordGeneratorModeView> views = new Dictionary<PasswordGeneratorMode, PasswordGeneratorModeView>();
		private PasswordConfiguration configuration;

		public PasswordGeneratorWindow(bool returnPassword) : this(returnPassword, BuilderHelper.CreateBuilder("Windows.PasswordGenerator.PasswordGeneratorWindow"))
		{
		}

		private PasswordGeneratorWindow(bool returnPassword, Builder builder) : base(builder.GetRawOwnedObject(nameof(PasswordGeneratorWindow)))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			// Works on a copy; the options get it back when the dialog responds.
			configuration = (OptionManager.Options.PasswordGenerator.Configuration ?? new PasswordConfiguration()).Clone();

			views[PasswordGeneratorMode.Default] = new PasswordGeneratorDefaultView(configuration);
			views[PasswordGeneratorMode.Pattern] = new PasswordGeneratorPatternView(configuration);
			views[PasswordGeneratorMode.Pronounceable] = new PasswordGeneratorPronounceableView(configuration);
			views[PasswordGeneratorMode.Readable] = new PasswordGeneratorReadableView(configuration);
			foreach (var pair in views)
			{
				// The views' constructors do not load the configuration, so it is loaded here.
				pair.Value.LoadPasswordConfigurationIntoView(configuration);
				// A stack only shows visible children.
				pair.Value.Show();
				modeStack.AddNamed(pair.Value, pair.Key.ToString());
			}

			// Filling the combo makes the configured mode active, which shows its view.
			EnumHelper.PopulateLocalized<PasswordGeneratorMode>(cbMode, mode => mode == configuration.Mode);

			butOk.Visible = returnPassword;
			if (!returnPassword)
			{
				butCancel.Label = "_Close";
			}

			Generate();
		}

		/// <summary>
		/// The result entry's text when OK was clicked; null otherwise.
		/// </summary>
		public string Password { get; private set; }

		private PasswordGeneratorMode SelectedMode
		{
			get
			{
				TreeIter iter;
				if (cbMode.GetActiveIter(out iter))
				{
					return (PasswordGeneratorMode)cbMode.Model.GetValue(iter, 1);
				}

				return PasswordGeneratorMode.Default;
			}
		}

		/// <summary>
		/// Reads the visible view into a new configuration (the other modes' fields are kept) and
		/// makes it the current one.
		/// </summary>
		private void SaveCurrentView()
		{
			var newConfiguration = configuration.Clone();
			views[SelectedMode].SaveToPasswordConfiguration(newConfiguration);
			configuration = newConfiguration;
		}

		private void Generate()
		{
			SaveCurrentView();
			txtPassword.Text = PasswordGeneratorManager.Generate(configuration);

			if (configuration.Mode == PasswordGeneratorMode.Pattern)
			{
				OptionManager.Options.PasswordGenerator.RememberPattern(configuration.Pattern);
				var patternView = (PasswordGeneratorPatternView)views[PasswordGeneratorMode.Pattern];
				patternView.LoadMruPatterns();
				// Reloading the list may clear the combo's entry, so the pattern is put back.
				patternView.LoadPasswordConfigurationIntoView(configuration);
			}
		}

		// *******************************
		// Event Handlers
		// *******************************

		private void OnModeChanged(object sender, EventArgs args)
		{
			modeStack.VisibleChildName = SelectedMode.ToString();
		}

		private void OnGenerate(object sender, EventArgs args)
		{
			Generate();
		}

		private void OnCopy(object sender, EventArgs args)
		{
			Clipboard.Get(Gdk.Selection.Clipboard).Text = txtPassword.Text;
		}

		private void OnOk(object sender, EventArgs args)
		{
			Password = txtPassword.Text;
			Respond(ResponseType.Accept);
		}

		private void OnCancel(object sender, EventArgs args)
		{
			Respond(ResponseType.Cancel);
		}

		/// <summary>
		/// Runs on every response, including closing the window, and saves the settings.
		/// </summary>
		private void OnDialogResponse(object sender, ResponseArgs args)
		{
			SaveCurrentView();
			OptionManager.Options.PasswordGenerator.Configuration = configuration.Clone();
			OptionManager.SaveOptions(false);
		}
	}
}
