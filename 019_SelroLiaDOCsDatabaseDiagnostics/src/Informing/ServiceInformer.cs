/*
 * Implements IInformer for running without a UI by forwarding text to an ISetupOutput given to the
 * constructor. Color arguments are accepted but never passed on, so only message text reaches
 * PutMessage. Output methods go through Writing, which does nothing in SilentMode, serializes
 * writes under a lock shared by all instances and records the time of the last output. Members
 * return the same instance so calls can be chained.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.DatabaseDiagnosticsCommon;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties;
using SelroLia.DOCs.ServerResources.Attributes;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseDiagnostics.Informing
{
	// Properties.Resources of 020, not the namespace SelroLia.DOCs.Resources (058), which the name finds first.
	using Resources = SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties.Resources;

	/// <summary>
	/// Сервисный информер для работы без UI.
	/// </summary>
	sealed class ServiceInformer : IInformer
	{
		/// <summary>
		/// Создает новый экземпляр <see cref="ServiceInformer"/>.
		/// </summary>
		/// <param name="setupOutput">Интерфейс вывода процесса установки.</param>
		public ServiceInformer(ServerSetup.Actions.Diagnostics.ISetupOutput setupOutput)
		{
			_setupOutput = setupOutput;

			// _instance refers to this object and is what the chaining methods return.
			_instance = this;
		}

		/// <inheritdoc/>
		public DateTime LastWorkingOutputTimeStamp { get; set; } = DateTime.Now.AddYears(1);

		/// <inheritdoc/>
		public Color DefaultColor { get; set; } = Color.White;

		/// <inheritdoc/>
		public string ObjectNameForRunningNote { get => _objectNameForRunningNote; set => _objectNameForRunningNote = value; }

		/// <inheritdoc/>
		public bool SilentMode { get => _silentMode; set => _silentMode = value; }

		/// <inheritdoc/>
		public IInformer ClearObjectNameForRunningNote()
		{
			ObjectNameForRunningNote = null;
			return _instance;
		}

		/// <inheritdoc/>
		public IInformer EraseRunningNote()
		{
			return _instance;
		}

		/// <inheritdoc/>
		public IInformer SetInformer(object informer)
		{
			return _instance;
		}

		/// <inheritdoc/>
		public IInformer Write(string message, Color color)
		{
			// The color is dropped here, so the setup output receives only the text.
			Writing(() =>
			{
				_setupOutput.PutMessage(message);
			});

			return _instance;
		}

		/// <inheritdoc/>
		public IInformer Write(string message)
		{
			// DefaultColor is passed along but, like any color, is not used by Write(string,
			// Color).
			return Write(message, DefaultColor);
		}

		/// <inheritdoc/>
		public IInformer WriteAboutInfo()
		{
			// The two fixed lines go through Writing, so nothing is written in silent mode.
			Writing(() =>
			{
				_setupOutput.PutMessage("18.0.3.0");
				_setupOutput.PutMessage("Copyright © 1989-2026 Contoso Labs, Ltd. All rights reserved.");
			});

			return this;
		}

		/// <inheritdoc/>
		public IInformer WriteArgumentsInfo(bool closeApp)
		{
			return _instance;
		}

		/// <inheritdoc/>
		public IInformer WriteParsedArgumentsInfo(List<string> switches, string configurationFilePath)
		{
			// The early return avoids building the output lambda at all when silent, since Writing
			// would skip it anyway.
			if (SilentMode)
			{
				return _instance;
			}

			// The lambda calls WriteLine, which calls Writing again while the outer lock is held.
			// Because lock is reentrant on the same thread, this nesting does not deadlock.
			return Writing(() =>
			{
				// The parameterless WriteLine returns without output, so only the lines carrying
				// text reach the setup output.
				WriteLine();
				WriteLine(Resources.DatabaseDiagnosticsServerArgs);
				WriteLine();

				// The switches header and list appear only when at least one switch was parsed.
				if (switches.Count > 0)
				{
					WriteLine();
					WriteLine(Resources.DatabaseDiagnosticsSwitches);
					switches.ForEach((text) => WriteLine(text));
				}

				WriteLine();
			});
		}

		/// <inheritdoc/>
		public IInformer WriteSettingsInfo(DatabaseDiagnosticsSessionSettings settings)
		{
			return Writing(() =>
			{
				WriteLine(string.Format(Texts.ConfigurationValue, settings.Name));
				WriteLine(string.Format(Texts.DatabaseDiagnosticsDatabaseForDiagnosticsValue, settings.TargetDatabase.DatabaseName));
				WriteLine(string.Format(Texts.ServerValue, settings.TargetDatabase.Server, settings.TargetDatabase.Port, settings.TargetDatabase.Platform));

				// Exactly one line is written here: either the Windows-authentication text or the
				// formatted user name.
				WriteLine(settings.TargetDatabase.UseWindowsIdentity ? Texts.WindowsAuthorizationText : string.Format(Texts.UserNameValue, settings.TargetDatabase.User));

				WriteLine(string.Format(Texts.DatabaseNameValue, settings.TargetDatabase.DatabaseName));
				WriteLine(string.Format(Texts.DatabaseFolderValue, settings.TargetDatabase.DatabaseFolder));
				WriteLine(Texts.DatabaseDiagnosticsDiagnosticProceduresText);
				// Each procedure is written with a four-space indent in front of its localized
				// description.
				settings.DiagnosticProceduresSettings.ForEach(x => WriteLine($"{"    "}{x.Type.GetLocalizedDescription()}"));

				WriteLine(Texts.OptionsText);
				WriteLine(string.Format(Texts.DatabaseDiagnosticsOutputOnlyErrorsValue, "    ", settings.OutputOnlyErrors.AsCheckable()));
				WriteLine(string.Format(Texts.AllowVersionMismatchValue, "    ", settings.AllowVersionMismatch.AsCheckable()));
			});
		}

		/// <inheritdoc/>
		public IInformer WriteLine()
		{
			return _instance;
		}

		/// <inheritdoc/>
		public IInformer WriteLine(string message, Color color)
		{
			return Writing(() =>
			{
				_setupOutput.PutMessage(message);
			});
		}

		/// <inheritdoc/>
		public IInformer WriteLine(string message)
		{
			return Writing(() =>
			{
				_setupOutput.PutMessage(message);
			});
		}

		/// <inheritdoc/>
		public IInformer WriteRunningNote()
		{
			if (!SilentMode)
			{
				// The object-name template is used only for a non-empty name; null or "" falls
				// back to the plain running text.
				string informationString = !string.IsNullOrEmpty(ObjectNameForRunningNote) ?
					string.Format(Resources.DatabaseDiagnosticsRunningWithObjectName, ObjectNameForRunningNote) :
					Resources.DatabaseDiagnosticsRunning;

				WriteLine(informationString);
			}

			return this;
		}

		/// <summary>
		/// Выводит сообщение.
		/// </summary>
		/// <param name="writingAction">Действие вывода.</param>
		/// <returns>Возвращает <see cref="IInformer"/>.</returns>
		/// <remarks>
		/// Обработка необходима, чтобы сообщения не перекрывали друг друга в случае асинхронного вывода.
		/// </remarks>
		IInformer Writing(Action writingAction)
		{
			if (!SilentMode)
			{
				// The lock is static, so writes from every instance and thread are serialized and
				// messages cannot interleave.
				lock (_lock)
				{
					EraseRunningNote();

					writingAction.Invoke();

					// The timestamp is set only after the action returns; if PutMessage throws,
					// the lock is released and the old time stays.
					SetLastOutputTimeStamp();
				}
			}

			return _instance;
		}

		/// <summary>
		/// Устанавливает последний временной штамп вывода.
		/// </summary>
		void SetLastOutputTimeStamp()
		{
			LastWorkingOutputTimeStamp = DateTime.Now;
		}

		static readonly object _lock = new object();

		readonly ServerSetup.Actions.Diagnostics.ISetupOutput _setupOutput;
		string _objectNameForRunningNote;
		/// <summary>
		/// When true, Writing skips the action entirely, so the output and the timestamp are both
		/// left unchanged.
		/// </summary>
		bool _silentMode;
		readonly ServiceInformer _instance;
	}
}
