/*
 * Reads profile XML files for the batch window: their display name, and the picture to show for
 * them. Initialize must run before the other methods. It starts the profile engine under a random
 * listener id, reloads its license, and loads the shared pics.xml from Profiles under the config
 * path. GetPicture and GetProfileName absorb errors and return a fallback instead.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml;
using Zalvavia.eValidator.BatchProcessing.Properties;
using Zalvavia.eValidator.SharedLib.Utilities;
using Zalvavia.Workflow.Engine;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Configuration;
using Microsoft.Extensions.Logging;

namespace Zalvavia.eValidator.BatchProcessing.Model;

public class ProfileHandler
{
	public string ContainerListenerId;
	/// <summary>
	/// Shared by all instances and replaced on each Initialize. If pics.xml fails to load, this
	/// holds an empty document rather than null.
	/// </summary>
	private static XmlDocument _flags;
	private readonly IEngineContainer _profileEngine;
	private readonly ILogger<ProfileHandler> _logger;
	private readonly IUtility _utility;

	internal ProfileHandler(IEngineContainer profileEngine, ILogger<ProfileHandler> logger, IUtility utility)
	{
		_profileEngine = profileEngine;
		_logger = logger;
		_utility = utility;
	}
	public void Initialize()
	{
		// The listener id is the 32 hex digits of a new GUID without hyphens.
		ContainerListenerId = Guid.NewGuid().ToString().Replace("-", "");
		_profileEngine.Initialize(ContainerListenerId, null);

		try
		{
			_profileEngine.License.ReloadLicense(null, null);
		}
		catch
		{
			// No license?
		}

		try
		{
			_flags = new XmlDocument();
			_flags.Load(Path.Combine(_profileEngine.Configuration.ConfigPath, "Profiles", "pics.xml"));
		}
		catch
		{
			// file does not exist
		}
	}

	/// <summary>
	/// The profile's root "picture" attribute, if it can be read, is handed to
	/// ProfileUtility.GetProfileFlag as the default picture, along with the flags document. Any
	/// failure returns null.
	/// </summary>
	public Image GetPicture(string path)
	{
		Image img = null;

		var defPic = string.Empty;

		try
		{
			var doc = new XmlDocument();
			try
			{
				doc.Load(path);
				if (doc.DocumentElement.Attributes["picture"] != null)
				{
					defPic = doc.DocumentElement.Attributes["picture"].Value;
				}
			}
			catch
			{
				// do nothing if failed
			}

			img = ProfileUtility.GetProfileFlag(_profileEngine.Configuration.ConfigPath, Resources.ResourceManager, path, ref defPic, _flags);
		}
		catch
		{
			// no profile flag. do nothing
		}

		return img;
	}

	/// <summary>
	/// A relative path is taken to be under Profiles in the config path. Returns "?" when an
	/// encrypted profile can't be decrypted. Returns the localized "Please select" when any other
	/// step fails, including a profile without a name attribute.
	/// </summary>
	public string GetProfileName(string path)
	{
		try
		{
			var doc = new XmlDocument();
			if (!Path.IsPathRooted(path))
			{
				path = Path.Combine(_profileEngine.Configuration.ConfigPath, "Profiles", path);
			}

			doc.Load(path);
			var node = doc.DocumentElement;
			if (node is { Name: "EncryptedData" })
			{
				try
				{
					_utility.DecryptProfile(doc);
				}
				catch (Exception ex)
				{
					_logger.LogError(ex.Message, ex);
					return "?";
				}
			}

			return doc.SelectSingleNode("profile/@name").Value;
		}
		catch
		{
			return _profileEngine.Localization.GetWithDefault("i18n_batch_please_select", "Please select");
		}
	}
}
