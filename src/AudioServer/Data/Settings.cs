using System;
using System.IO;
using System.Xml;

namespace Com.VelneLia.AudioServer.Data
{
    /// <summary>
    /// Defines the settings for the entire server, including the settings for
    /// the manifest and each device.
    /// </summary>
    /// 
    internal sealed class Settings
    {
        #region Constructors and Destructor

        /// <summary>
        /// Initializes static members of the <see cref="Settings"/> class.
        /// </summary>
        /// 
        static Settings()
        {
            // ApplicationData is the per-user roaming folder. All three paths are fixed once per
            // process, before any instance is built.
            string appdataPath = Environment.GetFolderPath(
                Environment.SpecialFolder.ApplicationData);

            Settings.SettingsDirectory = Path.Combine(appdataPath,
                @"Contoso Care\Northwind Clinic\Audio Server");

            Settings.SettingsPath = Path.Combine(Settings.SettingsDirectory,
                "Settings.xml");

            Settings.TracksDirectory = Path.Combine(Settings.SettingsDirectory,
                "Tracks");
        }

        /// <summary>
        /// Constructs an instance of the <see cref="Settings"/> class.
        /// </summary>
        /// 
        public Settings()
        {
            // Every failure below leaves the constructor as an AudioServerException, and no
            // partially loaded Settings is returned.
            try
            {
                // Load the manifest and device settings.
                if (!File.Exists(Settings.SettingsPath))
                {
                    // A missing file is an error, not a cue to fall back to defaults. Nothing in
                    // this constructor creates it.
                    throw new AudioServerException(
                        "The settings file '" + Settings.SettingsPath +
                        "' does not exist.");
                }

                XmlDocument document = new XmlDocument();
                // With no resolver, the document cannot fetch external DTDs or entities while
                // loading.
                document.XmlResolver = null;
                // The text is decoded by File.ReadAllText before parsing, so any encoding named in
                // the XML declaration is not used to decode it.
                document.LoadXml(File.ReadAllText(Settings.SettingsPath));

                // The root element must be named Settings. Only the first matching Manifest is
                // used.
                XmlNode manifestNode = document.SelectSingleNode(
                    "Settings/Manifest");
                if (manifestNode == null)
                {
                    throw new AudioServerException(
                        "The settings file '" + Settings.SettingsPath +
                        "' does not contain a 'Manifest' element.");
                }
                // The manifest is built before the devices, so a manifest error is reported even
                // when the devices section is also broken.
                this.Manifest = new Manifest(manifestNode);

                XmlNode devicesNode = document.SelectSingleNode(
                    "Settings/Devices");
                if (devicesNode == null)
                {
                    throw new AudioServerException(
                        "The settings file '" + Settings.SettingsPath +
                        "' does not contain a 'Devices' element.");
                }
                // This throws if two Device elements share an ID.
                this.Devices = new Devices(devicesNode);
            }
            catch (AudioServerException)
            {
                // Since settings and derived types throw exceptions derived
                // from AudioServerException, re-throw the exception to avoid
                // further wrappings.
                throw;
            }
            catch (Exception e)
            {
                throw new AudioServerException(e.Message, e);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the settings directory for the application.
        /// </summary>
        /// 
        /// <value>
        /// The settings directory for the application.
        /// </value>
        /// 
        public static string SettingsDirectory
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the settings file path for the application.
        /// </summary>
        /// 
        /// <value>
        /// The settings file path for the application.
        /// </value>
        /// 
        public static string SettingsPath
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the tracks directory for stored tracks.
        /// </summary>
        /// 
        /// <value>
        /// The tracks directory for stored tracks.
        /// </value>
        /// 
        public static string TracksDirectory
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the devices settings.
        /// </summary>
        /// 
        /// <value>
        /// The devices settings.
        /// </value>
        /// 
        public Devices Devices
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the manifest settings.
        /// </summary>
        /// 
        /// <value>
        /// The manifest settings.
        /// </value>
        /// 
        public Manifest Manifest
        {
            get;
            private set;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the file path for a stored track with the specified identifier
        /// and extension.
        /// </summary>
        /// 
        /// <param name="trackId">
        /// The identifier for the track, e.g. 50A-50B.
        /// </param>
        /// 
        /// <param name="extension">
        /// The file path extension for the track, e.g. .mp3.
        /// </param>
        /// 
        /// <returns>
        /// The file path for a stored track.
        /// </returns>
        /// 
        public static string GetTrackPath(string trackId, string extension)
        {
            if (trackId == null)
            {
                throw new ArgumentNullException("trackId");
            }

            if (extension == null)
            {
                throw new ArgumentNullException("extension");
            }

            // ChangeExtension replaces anything after the last dot in the file name. For example,
            // "50A-50B" with ".mp3" gives Tracks\50A-50B.mp3, and "a.b" with ".mp3" gives
            // Tracks\a.mp3.
            return Path.ChangeExtension(
                Path.Combine(Settings.TracksDirectory, trackId), extension);
        }

        /// <summary>
        /// Saves the settings.
        /// </summary>
        /// 
        public void Save()
        {
            try
            {
                XmlDocument document = new XmlDocument();
                // The document is rebuilt from the in-memory objects. Anything in the old file
                // that these objects do not model is lost on save.
                XmlElement settingsNode = Xml.AppendElement(document, "Settings");
                this.Manifest.WriteTo(Xml.AppendElement(settingsNode, "Manifest"));
                this.Devices.WriteTo(Xml.AppendElement(settingsNode, "Devices"));

                // The file is overwritten in full and written without an XML declaration. If the
                // settings directory does not exist, the write fails and the error is wrapped.
                File.WriteAllText(Settings.SettingsPath, Xml.Format(document));
            }
            catch (AudioServerException)
            {
                // Since the settings instance and XML operations throw
                // exceptions derived from AudioServerException, re-throw the
                // exception to avoid further wrappings.
                throw;
            }
            catch (Exception e)
            {
                throw new AudioServerException(e.Message, e);
            }
        }

        #endregion
    }
}
