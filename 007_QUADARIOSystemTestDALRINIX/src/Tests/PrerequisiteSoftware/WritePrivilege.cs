/*
 * Checks that the current user can write to the local application-data folder and the Program
 * Files folder. GetValue expands the environment variables, tries each folder in turn and collects
 * every one that fails. If any fail, it switches RawValue from OK to NoPermission and registers
 * the result list again with a description naming the failed folders. GetFolderNameString turns
 * folder lists into readable text for both the recommendation and that description.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Permissions;
using System.Text;

namespace QUADARIO.SystemTest.DALRINIX.Tests.PrerequisiteSoftware
{
    public class WritePrivilege : Test
    {
        private string _resultDescription;
        /// <summary>
        /// Kept unexpanded; Environment.ExpandEnvironmentVariables resolves them on every run and
        /// leaves a variable it cannot resolve unchanged.
        /// </summary>
        private readonly string[] _checkingDirectoryList = new[] 
        { 
            "%LOCALAPPDATA%", 
            "%PROGRAMFILES%" 
        };

        public WritePrivilege()
        {
            _title = "Write Privilege: ";
            _groupId = TestGroups.DalrinixPrerequisiteSoftwareTestGroup.GroupId;
            _testId = "Dalrinix.WritePrivilege";
            _helpId = _testId;

            _defaultDescription = null;
            _defaultRecommendation = null;
            _groupName = TestGroups.DalrinixPrerequisiteSoftwareTestGroup.TestGroupName;
            IsHelpAvailable = false;

            CreateResultsList();
        }

        protected override void GetValue()
        {
            RawValue = "OK";

            var envExpandedCheckingDirectoryList = _checkingDirectoryList.Select(Environment.ExpandEnvironmentVariables)
                .ToArray();

            // Rebuilt each run so it names the expanded paths, for example "A and B" for two
            // folders.
            _defaultRecommendation = "User should have write access to folders: " + GetFolderNameString(envExpandedCheckingDirectoryList);

            var permissionFailList = new List<string>(_checkingDirectoryList.Length);

            // A failure on one folder does not stop the check of the next.
            foreach (var directory in envExpandedCheckingDirectoryList)
            {
                try
                {
                    var permissionSet = new PermissionSet(PermissionState.None);
                    var permission = new FileIOPermission(FileIOPermissionAccess.Write, directory);
                    permissionSet.AddPermission(permission);

                    // The code access permission granted to the AppDomain passes in full trust, so
                    // the folder's file-system rights are tested by creating a file that is removed
                    // on close.
                    if (permissionSet.IsSubsetOf(AppDomain.CurrentDomain.PermissionSet))
                        using (File.Create(Path.Combine(directory, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose))
                            continue;

                    permissionFailList.Add(directory);
                }
                catch (Exception)
                {
                    permissionFailList.Add(directory);
                }
            }

            // With no failures, RawValue stays OK and the result list is not rebuilt.
            if (!permissionFailList.Any()) return;

            RawValue = "NoPermission";
            _resultDescription = "User has no write access to folders " + GetFolderNameString(permissionFailList);
            CreateResultsList();
        }

        /// <summary>
        ///     convert folder names into a readable string
        /// </summary>
        private static string GetFolderNameString(IEnumerable<string> directoryNames)
        {
            var folderNamesSb = new StringBuilder();
            // Reuses the input when it is already an array, so the sequence is enumerated at most
            // once.
            var directoryList = directoryNames as string[] ?? directoryNames.ToArray();
            int count = directoryList.Count();
            // A single name is returned as is, and an empty list skips the loop and gives an empty
            // string.
            if (count == 1)
            {
                return directoryList[0];
            }
            else
            {
                // Names are joined with commas, with " and " before the last: A, B, C becomes "A,
                // B and C", and A, B becomes "A and B".
                for (int i = 0; i < count; i++)
                {
                    folderNamesSb.Append(directoryList[i]);

                    if (i == count - 1)
                    {
                        continue;
                    }

                    if (i == count - 2)
                    {
                        folderNamesSb.Append(" and ");
                    }
                    else
                    {
                        folderNamesSb.Append(", ");
                    }
                }
            }

            return folderNamesSb.ToString();
        }

        private void CreateResultsList()
        {
            // Registers one result for each RawValue outcome, OK and NoPermission.
            AddTestResult(new TestResult("OK", // TestResultId
                "DALRINIX.WritePrivilege.OK", //ResultTitle
                TestStatus.Success, // TestStatus
                null,
                null));

            // _resultDescription is still null when this runs from the constructor, so this result
            // is registered with no description; GetValue registers it again with the failing
            // folders.
            AddTestResult(new TestResult("NoPermission", // TestResultId
                "DALRINIX.WritePrivilege.NoPermission", //ResultTitle
                TestStatus.Failed, // TestStatus
                _resultDescription,
                null));
        }
    }
}
