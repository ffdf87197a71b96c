/*
 * Handles maintenance of the database through one shared DataManager: compacting, copying,
 * replacing, moving and switching the active data file. Each operation catches any exception and
 * rethrows it as a BusinessException labelled with the step. Selecting a file records its path in
 * the current user's registry, and selecting the default removes that record, so these two calls
 * decide which file is remembered.
 */
using System;
using System.IO;
using Microsoft.Win32;

using sellenor.Data;
using sellenor.Utilities;

namespace sellenor.Business
{
    public class DataBusiness
    {
        private readonly DataManager mDataManager;

        public DataBusiness(DataManager dataManager)
        {
            mDataManager = dataManager;
        }

        public void Compact()
        {
            try
            {
                mDataManager.Compact();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Kompaktera databas", ex);
            }
        }

        public void Backup(string toFileName)
        {
            try
            {
                mDataManager.Copy(toFileName);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Kopiera databas", ex);
            }
        }

        public void Restore(string fromFileName)
        {
            try
            {
                mDataManager.Replace(fromFileName);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Återställ databas", ex);
            }
        }

        public void Select(string fileName)
        {
            try
            {
                // The switch happens before the registry write, so if the write fails the data
                // manager already uses the new file while the exception still reaches the caller.
                mDataManager.SwitchDataBase(fileName);

                // CreateSubKey opens existing keys or creates missing ones, so this path works on
                // first run; the last two levels follow application name and main version, so each
                // main version remembers its own file. Both keys are closed afterwards.
                using (RegistryKey software = Registry.CurrentUser.OpenSubKey("Software", true))
                using (RegistryKey key = software.CreateSubKey(@"Godman\" + SettingsTool.GetApplicationName() + @"\" + SettingsTool.GetMainVersion()))
                    key.SetValue("datafile", fileName);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Välj databas", ex);
            }
        }

        public void SelectDefault()
        {
            try
            {
                // The default path is the roaming application data folder with a fixed subfolder
                // appended by plain concatenation, then the database name from SettingsTool joined
                // with Path.Combine.
                string fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\GodmanRedovisning", SettingsTool.GetDbName());
                mDataManager.SwitchDataBase(fileName);

                using (RegistryKey software = Registry.CurrentUser.OpenSubKey("Software", true))
                using (RegistryKey key = software.CreateSubKey(@"Godman\" + SettingsTool.GetApplicationName() + @"\" + SettingsTool.GetMainVersion()))
                    key.DeleteValue("datafile", false);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Välj databas", ex);
            }
        }

        public string Version
        {
            get
            {
                // Unlike the other members, Version is not wrapped, so any failure reaches the
                // caller unconverted.
                return mDataManager.Version;
            }
        }

        public void Move(string toFileName)
        {
            try
            {
                mDataManager.Move(toFileName);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Flytta databas", ex);
            }
        }

    }
}
