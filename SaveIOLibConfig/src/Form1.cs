/*
 * Saves a snapshot of an I/O library configuration from the local machine registry, along with
 * related driver files, into the current user's roaming application-data folder. Main picks a
 * registry root from one of two probe keys and stops a named Windows service if it is running. It
 * then reads the root's values and subkeys into two DataTables of one DataSet, dropping listed
 * names, and walks all other subkeys through the recursive RetrieveReg. Every row records its path
 * under one fixed saved root rather than the real source root, so the output has the same layout
 * whichever root was read. After the XML and its schema are written, .ini files are copied and
 * vxi* directories are moved into subfolders, and any exception in that stage prints a message and
 * sets exit code -1.
 */
using System;
using System.Data;
using System.IO;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using System.ComponentModel;
using System.ServiceProcess;

namespace SaveIOLibConfig
{
    /// <summary>
    /// Summary description for Form1.
    /// </summary>
    public class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Designer container for child components; InitializeComponent adds none, so it stays null
        /// and Dispose checks for that.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Main never constructs or shows this form; the class mainly holds the static Main and
        /// RetrieveReg.
        /// </summary>
        public Form1()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // disposing is true only for an explicit Dispose call, not the finalizer, so managed
            // components are released only on that path.
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            // Runs on both paths so the base form always releases its own resources.
            base.Dispose( disposing );
        }

        /// <summary>
        /// Recursive call to return the reg tree.
        /// </summary>
        public static void RetrieveReg(ref DataTable entryTable, ref DataTable valueTable, string regEntry, string regEntrySaved)
        {
            // Walks one registry key depth first: regEntry is the real path under
            // HKEY_LOCAL_MACHINE and regEntrySaved is the path written to the tables, and each
            // level appends the same "\name" to both. For example, regEntry "R\A" and
            // regEntrySaved "S\A" with child "B" recurse with "R\A\B" and "S\A\B". The tables are
            // only given new rows, never replaced.
            try
            {
                // The entry row is added before the key is opened, so a path is recorded even when
                // the key is missing or has no values; this method adds one entry row per key
                // visited.
                DataRow row = entryTable.NewRow();
                row["RegEntries"] = regEntrySaved;
                entryTable.Rows.Add(row);

                // OpenSubKey opens read-only and returns null for a missing key, in which case
                // only the entry row above remains.
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(regEntry);
                if (rk != null)
                {
                    // A key with no values skips straight to its subkeys.
                    if (rk.ValueCount != 0)
                    {
                        string[] values = rk.GetValueNames();
                        foreach (string value in values)
                        {
                            DataRow dataRow = valueTable.NewRow();
                            // SubKeyName repeats the saved path, which is what ties a value row to
                            // its entry row in the XML.
                            dataRow["SubKeyName"] = regEntrySaved;
                            dataRow["ValueName"] = value;
                            // Binary values are stored as dash-separated hex. For example, bytes
                            // 0x01 and 0xAB become "01-AB". Multi-string values are stored one
                            // string a line, and every other type through ToString.
                            if (rk.GetValue(value).GetType().ToString() == "System.Byte[]")
                            {
                                // The type name is compared as a string; a match means a
                                // REG_BINARY value, which BitConverter renders as dash-separated
                                // hex.
                                Byte[] byteArray = (Byte[])(rk.GetValue(value));
                                dataRow["Value"] = BitConverter.ToString(byteArray);
                            }
                            else
                            {
                                // A DWORD of 255 is stored as "255" and a multi-string {"a","b"}
                                // as "a\nb".
                                dataRow["Value"] = rk.GetValue(value) is string[] ? String.Join("\n", (string[])rk.GetValue(value)) : rk.GetValue(value).ToString();
                            }
                            // Add the row to the DataTable.
                            valueTable.Rows.Add(dataRow);
                        }
                    }
                    // Children are visited only after all of this key's values are stored, so a
                    // key's value rows come before its descendants' rows.
                    if (rk.SubKeyCount != 0)
                    {
                        string[] keys = rk.GetSubKeyNames();
                        foreach (string key in keys)
                        {
                            // regKey and regKeySaved grow in step so the real and saved paths keep
                            // the same depth.
                            string regKey = regEntry + "\\" + key;
                            string regKeySaved = regEntrySaved + "\\" + key;
                            // Each recursive call has its own try/catch, so an exception inside a
                            // child ends only that child's subtree and the loop goes on to its
                            // siblings.
                            RetrieveReg(ref entryTable, ref valueTable, regKey, regKeySaved);
                        }
                    }
                    // The key is closed after its children are walked, so one key per level of
                    // depth is open during the recursion.
                    rk.Close();
                }
            }
            catch (Exception)
            {
                //error
            }
        }


        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            // 
            // Form1
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(104, 0);
            this.Name = "Form1";
            this.Text = "Form1";

        }

        #region Main

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Either probe key enables the save; both are used only to choose the root and are
            // closed before any reading.
            RegistryKey recentVersionKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Agilent\IO Libraries");
            RegistryKey recentVersionKeyKS = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Hewlett-Packard\SICL\CurrentVersion");

            #region genSave
            // When neither key exists, Main returns without writing anything and the exit code
            // stays 0.
            if (recentVersionKey != null || recentVersionKeyKS != null)
            {
                string regRoot;
                string regRootAgilent;
                string regRootSaved;

                string driverFolder;

                const string softwareKey = "SOFTWARE";
                string regSoftIOLibraries;

                // The fixed second root is used only when the first probe key is absent; otherwise
                // the root is built from two of its values, for example MfgName "M" and KeyName
                // "K" give "SOFTWARE\M\K\CurrentVersion".
                if (recentVersionKey == null)
                {
                    regRoot = softwareKey + @"\Hewlett-Packard\SICL\CurrentVersion";
                }
                else
                {
                    string mfgName = (string)recentVersionKey.GetValue("MfgName");
                    string keyName = (string)recentVersionKey.GetValue("KeyName");
                    regRoot = softwareKey + @"\" + mfgName + @"\" + keyName + @"\CurrentVersion";
                }
                // Only the regRoot string carries forward from the probe keys.
                if (recentVersionKey != null)
                    recentVersionKey.Close();
                if (recentVersionKeyKS != null)
                    recentVersionKeyKS.Close();

                // Every saved path starts from this constant whatever root was read, so restoring
                // needs only one layout.
                regRootSaved = @"SOFTWARE\Agilent\IO Libraries\CurrentVersion";

                // Matched on display name with an exact, case-sensitive comparison.
                string serviceToFind = "Agilent Instrument Discovery Service";
                //verify Instrument Discovery Service is off (so the device configuration files do not change on us)
                ServiceController[] services = ServiceController.GetServices();

                foreach (ServiceController service in services)
                {
                    if (String.Equals(service.DisplayName, serviceToFind, System.StringComparison.InvariantCulture))
                    {
                        // Stop only sends the request and returns, so the loop below polls for the
                        // Stopped state.
                        if (service.Status != ServiceControllerStatus.Stopped)
                        {
                            // A 2000 ms budget in 200 ms steps gives at most 10 polls, about two
                            // seconds; if the service is still running after that, Main carries on
                            // without error.
                            int timeoutMilliseconds = 2 * 1000;
                            service.Stop();
                            while (timeoutMilliseconds > 0 && service.Status != ServiceControllerStatus.Stopped)
                            {
                                System.Threading.Thread.Sleep(200);
                                timeoutMilliseconds -= 200;
                                // Status is cached by ServiceController, so Refresh is needed for
                                // the loop to see a change.
                                service.Refresh();
                            }
                        }
                        // The loop ends at the first matching service whether or not it had to be
                        // stopped.
                        break;
                    }
                }

                // The DataSet name becomes the root element of the written XML, and the table
                // names become the row element names.
                DataSet xmlDs = new System.Data.DataSet("IORegInfo");
                // The try covers the registry walk, the XML write and the file work; the service
                // stop and the root choice above are outside it.
                try
                {
                    // Add IO Reg Entry Table
                    DataTable entryTable = xmlDs.Tables.Add("IORegEntries");

                    // Add Reg ValueName Table
                    DataTable valueTable = xmlDs.Tables.Add("RegValueNames");

                    // Columns added without a type hold strings, so every value is stored in text
                    // form.
                    entryTable.Columns.Add("RegEntries");
                    valueTable.Columns.Add("SubKeyName");
                    valueTable.Columns.Add("ValueName");
                    valueTable.Columns.Add("Value");

                    // The using disposes master even though Close is also called below; closing
                    // and then disposing the same key is harmless.
                    using (RegistryKey master = Registry.LocalMachine.OpenSubKey(regRoot))
                    {
                        // regRootAgilent keeps the source root because regRoot is reassigned for
                        // each subkey; regSoftIOLibraries tracks the saved path and starts at the
                        // saved root.
                        regRootAgilent = regRoot;
                        regSoftIOLibraries = regRootSaved;
                        // These are the values of the root key itself, saved under the bare saved
                        // root.
                        if (master != null && master.ValueCount != 0)
                        {
                            string[] values = master.GetValueNames();
                            foreach (string value in values)
                            {
                                // These values are not saved
                                switch (value)
                                {
                                    // A continue inside this switch applies to the enclosing
                                    // foreach, so a listed name gets no rows; matching is
                                    // case-sensitive, so other casings are saved.
                                    case "1394VersionCheck": continue;
                                    case "BaseDir": continue;
                                    case "CurrentVersion": continue;
                                    case "CurrentVersionNumber": continue;
                                    case "DataDir": continue;
                                    case "InstallDate": continue;
                                    case "InstallLevel": continue;
                                    case "IOCFGRebootVal": continue;
                                    case "IOLibrariesVisaPresent": continue;
                                    case "HpVisaPresent": continue;
                                    case "Platform": continue;
                                    case "PlatformName": continue;
                                    case "ProductCode": continue;
                                }

                                // We are going to save this information.
                                // Create new row and set the reference data column.
                                DataRow dataRow = entryTable.NewRow();
                                // One entry row is added per saved value, so the same path string
                                // repeats in IORegEntries once per value here, while RetrieveReg
                                // adds one per key.
                                dataRow["RegEntries"] = regSoftIOLibraries;
                                entryTable.Rows.Add(dataRow);

                                // Save the data
                                DataRow valueRow = valueTable.NewRow();
                                valueRow["SubKeyName"] = regSoftIOLibraries;
                                valueRow["ValueName"] = value;
                                // Same conversion as in RetrieveReg: bytes 0x01, 0xAB give
                                // "01-AB", multi-strings are joined with "\n", and anything else
                                // goes through ToString.
                                if (master.GetValue(value).GetType().ToString() == "System.Byte[]")
                                {
                                    Byte[] byteArray = (Byte[])master.GetValue(value);
                                    valueRow["Value"] = BitConverter.ToString(byteArray);
                                }
                                else
                                {
                                    valueRow["Value"] = master.GetValue(value) is string[] ? String.Join("\n", (string[])master.GetValue(value)) : master.GetValue(value).ToString();
                                }
                                // Add the row to the DataTable.
                                valueTable.Rows.Add(valueRow);
                            }
                        }

                        // Subkeys of the root are sorted into dropped names, four names handled
                        // inline, and the rest walked recursively.
                        if (master != null && master.SubKeyCount != 0)
                        {
                            string[] keys = master.GetSubKeyNames();

                            foreach (string key in keys)
                            {
                                #region delete some imcompatible junk
                                // These two subkeys are skipped entirely, values and children
                                // alike.
                                switch (key)
                                {
                                    // Skip old CAL save/restore key
                                    case "VISAInfo": continue;
                                    case "EVENTSERVER": continue;
                                }
                                #endregion

                                // The four named cases save only the direct values of their
                                // subkey; subkeys nested below them are not saved, unlike the
                                // default case.
                                switch (key)
                                {
                                    #region get Aliases
                                    // Values land under the saved path "<saved root>\Aliases".
                                    case "Aliases":
                                        regRoot = regRootAgilent + @"\Aliases";
                                        regSoftIOLibraries = regRootSaved + @"\Aliases";
                                        using (RegistryKey alias = master.OpenSubKey("Aliases"))
                                        {
                                            string[] subValues = alias.GetValueNames();

                                            foreach (string subValue in subValues)
                                            {
                                                #region delete some incompatible junk
                                                // Listed alias names are dropped before any row is
                                                // made; matching is case-sensitive.
                                                switch (subValue)
                                                {
                                                    case "82340": continue; //this is GPIB under a different name
                                                    case "82341": continue; //this is GPIB under a different name
                                                    case "82350": continue; //this is GPIB under a different name
                                                    case "82357": continue; //this is GPIB under a different name
                                                    case "ag82341": continue; //this is GPIB under a different name
                                                    case "ag82350": continue; //this is GPIB under a different name
                                                    case "age8491": continue; //this is HiSlip under a different name
                                                    case "agilan": continue; //this is LAN under a different name
                                                    case "e2071a": continue; //this is USB under a different name
                                                    case "e2078a": continue; //this is USB under a different name
                                                    case "e8491": continue; //this is HiSlip under a different name
                                                    case "hp82340": continue; //this is GPIB under a different name
                                                    case "hp82341": continue; //this is GPIB under a different name
                                                    case "hp82350": continue; //this is GPIB under a different name
                                                    case "hpe8491": continue;
                                                    case "hpilan": continue; //this is LAN under a different name
                                                    case "nigpib": continue; //this is GPIB under a different name
                                                    case "nivxi": continue; //this is VXI under a different name
                                                    case "usb488": continue; //this is USB under a different name
                                                    case "Serial": continue; //is obsolete under 18.0
                                                    case "hptcpi": continue; //is obsolete under 18.0
                                                    case "agtcpi": continue; //is obsolete under 18.0
                                                }
                                                #endregion

                                                // We are going to save this information.
                                                // Create new row and set the reference data column.
                                                DataRow dataRow = entryTable.NewRow();
                                                // As at the root, an entry row is added per value,
                                                // so "<saved root>\Aliases" repeats once per saved
                                                // alias.
                                                dataRow["RegEntries"] = regSoftIOLibraries;
                                                entryTable.Rows.Add(dataRow);

                                                // Save the data
                                                DataRow valueRow = valueTable.NewRow();
                                                valueRow["SubKeyName"] = regSoftIOLibraries;
                                                valueRow["ValueName"] = subValue;
                                                if (alias.GetValue(subValue).GetType().ToString() == "System.Byte[]")
                                                {
                                                    Byte[] byteArray = (Byte[])alias.GetValue(subValue);
                                                    valueRow["Value"] = BitConverter.ToString(byteArray);
                                                }
                                                else
                                                {
                                                    valueRow["Value"] = alias.GetValue(subValue) is string[] ? String.Join("\n", (string[])alias.GetValue(subValue)) : alias.GetValue(subValue).ToString();
                                                }
                                                // Add the row to the DataTable.
                                                valueTable.Rows.Add(valueRow);
                                            }
                                        }
                                        // Inside the switch, continue moves to the next root
                                        // subkey once the using block has closed the Aliases key.
                                        continue;
                                    //end begin Aliases
                                    #endregion

                                    #region get PARAMS
                                    case "PARAMS":
                                        // Same pattern as Aliases, with its own list of dropped
                                        // value names.
                                        regRoot = regRootAgilent + @"\PARAMS";
                                        regSoftIOLibraries = regRootSaved + @"\PARAMS";
                                        using (RegistryKey alias = master.OpenSubKey("PARAMS"))
                                        {
                                            string[] subValues = alias.GetValueNames();

                                            foreach (string subValue in subValues)
                                            {
                                                #region delete some incompatible junk
                                                // Dropped names are matched case-sensitively, so for
                                                // example "agusb488" would still be saved.
                                                switch (subValue)
                                                {
                                                    case "ag232i": continue; //this is Serial under a different name
                                                    case "ag341i": continue; //this is GPIB under a different name
                                                    case "ag350i": continue; //this is GPIB under a different name
                                                    case "ag357i": continue; //this is GPIB under a different name
                                                    case "ag491i": continue; //this is GPIB under a different name
                                                    case "aglansvr": continue; //is obsolete under 18.0
                                                    case "agtlan": continue; //this is LAN under a different name
                                                    case "agUsb488": continue; //this is USB under a different name
                                                    case "hpinst": continue; //is obsolete under 18.0
                                                    //Note *********************************************************************
                                                    //NOTE - nigpib is a legit entry and gets created with the install
                                                    //It only is present if the user uses Component Restore to remove
                                                    //the Agilent installed nigpib.dll
                                                    //End **********************************************************************
                                                    case "nigpib": continue; //this is GPIB under a different name
                                                    case "nitvxi": continue; //this is VXI under a different name
                                                }
                                                #endregion

                                                // We are going to save this information.
                                                // Create new row and set the reference data column.
                                                DataRow dataRow = entryTable.NewRow();
                                                dataRow["RegEntries"] = regSoftIOLibraries;
                                                entryTable.Rows.Add(dataRow);

                                                // Save the data
                                                DataRow valueRow = valueTable.NewRow();
                                                valueRow["SubKeyName"] = regSoftIOLibraries;
                                                valueRow["ValueName"] = subValue;
                                                if (alias.GetValue(subValue).GetType().ToString() == "System.Byte[]")
                                                {
                                                    Byte[] byteArray = (Byte[])alias.GetValue(subValue);
                                                    valueRow["Value"] = BitConverter.ToString(byteArray);
                                                }
                                                else
                                                {
                                                    valueRow["Value"] = alias.GetValue(subValue) is string[] ? String.Join("\n", (string[])alias.GetValue(subValue)) : alias.GetValue(subValue).ToString();
                                                }
                                                // Add the row to the DataTable.
                                                valueTable.Rows.Add(valueRow);
                                            }
                                        }
                                        // Ends this subkey's case and moves on to the next root
                                        // subkey.
                                        continue;
                                    //end PARAMS
                                    #endregion

                                    #region get Devices
                                    case "Devices":
                                        // Devices and VISADevices drop the same eight value names.
                                        regRoot = regRootAgilent + @"\Devices";
                                        regSoftIOLibraries = regRootSaved + @"\Devices";
                                        using (RegistryKey alias = master.OpenSubKey("Devices"))
                                        {
                                            string[] subValues = alias.GetValueNames();

                                            foreach (string subValue in subValues)
                                            {
                                                #region delete some incompatible junk
                                                switch (subValue)
                                                {
                                                    //this gets deleted because of Unicode
                                                    case "Copyright": continue;
                                                    // All eight names are dropped whatever their value
                                                    // type.
                                                    case "LastMod": continue;
                                                    case "ManfID": continue;
                                                    case "ManfVersion": continue;
                                                    case "ManfVersionNbr": continue;
                                                    case "Manufacturer": continue;
                                                    case "ModTool": continue;
                                                    case "SpecVersion": continue;
                                                }
                                                #endregion

                                                // We are going to save this information.
                                                // Create new row and set the reference data column.
                                                DataRow dataRow = entryTable.NewRow();
                                                dataRow["RegEntries"] = regSoftIOLibraries;
                                                entryTable.Rows.Add(dataRow);

                                                // Save the data
                                                DataRow valueRow = valueTable.NewRow();
                                                valueRow["SubKeyName"] = regSoftIOLibraries;
                                                valueRow["ValueName"] = subValue;
                                                if (alias.GetValue(subValue).GetType().ToString() == "System.Byte[]")
                                                {
                                                    Byte[] byteArray = (Byte[])alias.GetValue(subValue);
                                                    valueRow["Value"] = BitConverter.ToString(byteArray);
                                                }
                                                else
                                                {
                                                    valueRow["Value"] = alias.GetValue(subValue) is string[] ? String.Join("\n", (string[])alias.GetValue(subValue)) : alias.GetValue(subValue).ToString();
                                                }
                                                // Add the row to the DataTable.
                                                valueTable.Rows.Add(valueRow);
                                            }
                                        }
                                        // Ends the Devices case; any nested device subkeys are not
                                        // visited.
                                        continue;
                                    //end Devices
                                    #endregion

                                    #region get VISADevices
                                    case "VISADevices":
                                        // Handled the same way as Devices, only one level deep.
                                        regRoot = regRootAgilent + @"\VISADevices";
                                        regSoftIOLibraries = regRootSaved + @"\VISADevices";
                                        using (RegistryKey alias = master.OpenSubKey("VISADevices"))
                                        {
                                            string[] subValues = alias.GetValueNames();

                                            foreach (string subValue in subValues)
                                            {
                                                #region delete some incompatible junk
                                                // Same eight names as in Devices, matched
                                                // case-sensitively.
                                                switch (subValue)
                                                {
                                                    //this gets deleted because of Unicode
                                                    case "Copyright": continue;
                                                    case "LastMod": continue;
                                                    case "ManfID": continue;
                                                    case "ManfVersion": continue;
                                                    case "ManfVersionNbr": continue;
                                                    case "Manufacturer": continue;
                                                    case "ModTool": continue;
                                                    case "SpecVersion": continue;
                                                }
                                                #endregion

                                                // We are going to save this information.
                                                // Create new row and set the reference data column.
                                                DataRow dataRow = entryTable.NewRow();
                                                dataRow["RegEntries"] = regSoftIOLibraries;
                                                entryTable.Rows.Add(dataRow);

                                                // Save the data
                                                DataRow valueRow = valueTable.NewRow();
                                                valueRow["SubKeyName"] = regSoftIOLibraries;
                                                valueRow["ValueName"] = subValue;
                                                if (alias.GetValue(subValue).GetType().ToString() == "System.Byte[]")
                                                {
                                                    Byte[] byteArray = (Byte[])alias.GetValue(subValue);
                                                    valueRow["Value"] = BitConverter.ToString(byteArray);
                                                }
                                                else
                                                {
                                                    valueRow["Value"] = alias.GetValue(subValue) is string[] ? String.Join("\n", (string[])alias.GetValue(subValue)) : alias.GetValue(subValue).ToString();
                                                }
                                                // Add the row to the DataTable.
                                                valueTable.Rows.Add(valueRow);
                                            }
                                        }
                                        // Ends the VISADevices case and moves on to the next root
                                        // subkey.
                                        continue;
                                    //end VISADevices
                                    #endregion

                                    #region get the rest of the entries
                                    default:
                                        // Any other subkey is saved in full, all nested levels
                                        // included, with its real and saved paths built from the
                                        // same key name.
                                        regRoot = regRootAgilent + @"\" + key;
                                        regSoftIOLibraries = regRootSaved + @"\" + key;
                                        // RetrieveReg catches its own exceptions, so a failure in
                                        // one subtree never reaches the catch below and does not
                                        // stop the other subkeys.
                                        RetrieveReg(ref entryTable, ref valueTable, regRoot, regSoftIOLibraries);
                                        break;
                                    #endregion
                                }
                            }
                        }
                        // BaseDir is excluded from the saved values but read here as the folder
                        // that holds intfcfg and etc; if the root key or this value is absent,
                        // this line throws, the catch below reports it, and no XML is written.
                        driverFolder = master.GetValue("BaseDir").ToString();
                        master.Close();
                    }

                    // ApplicationData is the current user's roaming folder, so the snapshot is per
                    // user.
                    string currentUserFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    string folder1 = currentUserFolder + @"\agtIOInfo";
                    string folder2 = folder1 + @"\intfcfg";
                    string folder3 = folder1 + @"\etc";

                    // CreateDirectory does nothing for a folder that already exists, so reruns are
                    // fine.
                    Directory.CreateDirectory(folder1);
                    Directory.CreateDirectory(folder2);
                    Directory.CreateDirectory(folder3);

                    // WriteSchema embeds the XSD so ReadXml can rebuild both tables and their
                    // columns; an existing file is overwritten.
                    xmlDs.WriteXml(folder1 + @"\ioRegInfo.xml", XmlWriteMode.WriteSchema);

                    // The .ini source is taken from BaseDir only, with no fallback, so a missing
                    // folder makes GetFiles throw into the catch after the XML has already been
                    // written.
                    string srcFolder = driverFolder + @"\intfcfg";
                    string srcFolderX = driverFolder + @"\etc";

                    // The etc folder is looked for under BaseDir, then under the first common
                    // application-data path; the second path is used without checking, and if it
                    // is absent GetDirectories throws into the catch.
                    if (!Directory.Exists(srcFolderX))
                    {
                        string prodPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                        srcFolderX = prodPath + @"\Agilent\Agilent IO Libraries\VXI\etc";
                        if (!Directory.Exists(srcFolderX))
                        {
                            srcFolderX = prodPath + @"\Keysight\Keysight IO Libraries\VXI\etc";
                        }
                    }

                    // DirectoryInfo does not touch the disk until GetFiles or GetDirectories is
                    // called.
                    DirectoryInfo di = new DirectoryInfo(srcFolder);
                    DirectoryInfo dx = new DirectoryInfo(srcFolderX);
                    // A three-character extension pattern also matches longer extensions that
                    // begin with it, so "*.ini" can pick up files such as "a.inix".
                    FileInfo[] files = di.GetFiles("*.ini");
                    // Only directories directly under the etc folder whose names start with "vxi"
                    // are taken, matched case-insensitively by the file system.
                    DirectoryInfo[] subDirs = dx.GetDirectories("vxi*");
                    
                    foreach (FileInfo file in files)
                    {
                        // The overwrite flag makes each run replace earlier copies.
                        File.Copy(srcFolder + @"\" + file.Name, folder2 + @"\" + file.Name, true);
                    }

                    foreach (DirectoryInfo subDir in subDirs)
                    {
                        // Each directory keeps its own name under the user's etc folder.
                        string dstFolder = folder3 + @"\" + subDir.Name;
                        // Directories already present in the destination are left alone, and their
                        // source stays where it is.
                        if (!Directory.Exists(dstFolder))
                        {
                            // Directory.Move moves rather than copies, so the source directory is
                            // gone afterwards; it throws IOException across volumes, which the
                            // catch reports.
                            Directory.Move(srcFolderX + @"\" + subDir.Name, dstFolder);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Only the exception message is written to the console; files copied before
                    // the failure stay in place.
                    Console.WriteLine("Could not save the configuration: {0}", e.Message);
                    // Because Main returns void, Environment.ExitCode becomes the process exit
                    // code, so -1 marks a failed save and 0 is left otherwise.
                    Environment.ExitCode = -1;
                }
            }
            #endregion genSave
        } //main

        #endregion Main
    } //Form1
} //namespace SaveIOLibConfig
