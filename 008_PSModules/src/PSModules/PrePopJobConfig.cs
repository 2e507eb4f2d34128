/*
 * Provides PowerShell cmdlets that list, create, change and delete pre-population jobs through an
 * IPrePopClientLMSInterface client, plus two cmdlets that report machine registration and intended
 * role. The Set- and Update- filter and frequency cmdlets contact no server. They validate and
 * normalise their input and emit JobPathFiltersLMS or JobFrequencyLMS objects.
 * Add-TALVETRAPrePopulationJob maps those objects onto the Briririo.Zalvimex.Prime.Models job,
 * filter and frequency types and sends a new job. Update-TALVETRAPrePopulationJob reads the job
 * from the server and lays the supplied values over it. Each async client call is waited on
 * synchronously inside ProcessRecord, and start and stop times go to the server as MMddyyyyHHmmss
 * strings that getJobDetailsLMS parses back for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Management.Automation;
using System.Net.Http;
using Briririo.Zalvimex.Prime;
using Newtonsoft.Json;
using System.Text.RegularExpressions;


namespace PSModules
{
	/// <summary>
	/// Outer class holding the client, the license object and the shared helpers. Every nested
	/// cmdlet that needs isMachineLMS, getJobDetailsLMS or the license creates its own
	/// PrePopJobConfig in its constructor, so no state is shared between cmdlet instances.
	/// </summary>
	public class PrePopJobConfig
	{
		/// <summary>
		/// Used only by isMachineLMS. The cmdlets that list, add, update or delete jobs create
		/// their own PrePopHttpLMSClient and call through that instead.
		/// </summary>
		private IPrePopClientLMSInterface m_prePopLMSClient = new PrePopHttpLMSClient();
		/// <summary>
		/// Nested cmdlets read this private field directly as prePopConfig.m_license, which C#
		/// allows because they are declared inside PrePopJobConfig.
		/// </summary>
		private ILicense m_license = new License();


		/// <summary>
		/// Messages for the exceptions the job cmdlets throw. The same FAILED_TO_GET_JOB_DETAILS
		/// text is used both when a job is missing and when the caller's role hides it, so the two
		/// cases look the same to the user.
		/// </summary>
		public static class ErrorStrings
		{
			public static string FAILED_TO_GET_JOBS = "Failed to get pre-population job list from the server! Please make sure that the server is reachable and running.";
			public static string FAILED_TO_GET_JOB_DETAILS = "Failed to get pre-population job details from the server! Please check the job ID and make sure that the server is reachable and running.";
			public static string FAILED_TO_DELETE_JOB = "Error occurred while deleting the pre-population job. Please check the jobID.";
			public static string FAILED_TO_DELETE_ALL_JOBS = "Error occurred while deleting all pre-population jobs. Please make sure that the server is reachable and running.";
			public static string DATA_NOT_AVAILABLE = "Data not avaialble. Please verify that the server is running and reachable.";
			public static string NO_JOBS_FOUND = "No Jobs are available.";
		}

		// Check whether the machine is registered with LMS
		public async Task<bool> isMachineLMS()
		{
			// Any exception from GetLmsStatus propagates to the caller. Get-LMSStatus lets it
			// surface, while the display cmdlet catches it and treats the machine as not
			// registered.
			string machineRegisteredStatus = await m_prePopLMSClient.GetLmsStatus();
			
			// This is an exact, case-sensitive comparison. A null status, "registered" or any
			// other text all give false.
			if (machineRegisteredStatus == "REGISTERED")
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		// Returns a job specific to lms
		public PrePopJobLMS getJobDetailsLMS(Briririo.Zalvimex.Prime.Models.PrePopulationLMSJob job)
		{
			// Converts a server job into the PrePopJobLMS shape used for display. It changes the
			// integer flags to booleans, the time strings to DateTime and the extension enum to
			// text, and it copies the remaining fields unchanged.
			PrePopJobLMS prePopJobLMS = new PrePopJobLMS();
			prePopJobLMS.JobId = job.JobID;
			//job.CacheName is a string array for LMS job type.
			prePopJobLMS.CacheName = job.CacheName;
			prePopJobLMS.Frequency = Utilities.FrequencyToStringLMS(job.Frequency);
			// The format has no separators, so the value must be exactly fourteen digits: month,
			// day, four-digit year, hour, minute and second. This is the form that Add- and
			// Update-TALVETRAPrePopulationJob write. A null provider means the current culture is
			// used, and a malformed value throws FormatException out of the display cmdlet.
			prePopJobLMS.StartTime = DateTime.ParseExact(job.StartTime, "MMddyyyyHHmmss", null);
			prePopJobLMS.StopTime = DateTime.ParseExact(job.StopTime, "MMddyyyyHHmmss", null);
			prePopJobLMS.EndTime = null;
			prePopJobLMS.UNCPath = job.Filters.UNCPath;

			// Any non-zero value, not only 1, counts as recursive. The same holds for MetadataOnly
			// below.
			if (job.Filters.Recursive == 0)
			{
				prePopJobLMS.Recursive = false;
			}
			else
			{
				prePopJobLMS.Recursive = true;
			}

			if (job.Filters.MetadataOnly == 0)
			{
				prePopJobLMS.MetadataOnly = false;
			}
			else
			{
				prePopJobLMS.MetadataOnly = true;
			}

			prePopJobLMS.LastModifiedTime = Utilities.ConvertModifiedTimeToString(job.Filters.LastModifiedTime);
			// The server enum's Include/Exclude show as "Include"/"Exclude". Any other value
			// shows as an empty string.
			if (job.Filters.ExtensionFlag == Briririo.Zalvimex.Prime.Models.ExtensionType.Include)
			{
				prePopJobLMS.ExtensionFlag = "Include";
			}
			else if (job.Filters.ExtensionFlag == Briririo.Zalvimex.Prime.Models.ExtensionType.Exclude)
			{
				prePopJobLMS.ExtensionFlag = "Exclude";
			}
			else
			{
				prePopJobLMS.ExtensionFlag = "";
			}
			// Extensions are passed through as the comma-separated string stored on the server,
			// for example ".txt,.doc".
			prePopJobLMS.Extensions = job.Filters.Extensions;
			return prePopJobLMS;
		}


		/// <summary>
		/// Turns a frequency type and its numeric value into the readable label that is stored in
		/// JobFrequencyLMS.Value. Types 1, 2 and 3 are handled, and any other type returns an empty
		/// string. It does no range checking of its own, because the callers validate first.
		/// </summary>
		public static string SetFrequencyValue(uint freqJobType, string freqValue)
		{
			string value = string.Empty;
			switch (freqJobType)
			{
				// Type 1 accepts only the listed intervals. For example, "10" gives "ten days",
				// while "7" or "8" fall to default and give an empty string.
				case 1:
					switch (freqValue)
					{
						case "1":
							value = "day";
							break;
						case "2":
							value = "two days";
							break;
						case "3":
							value = "three days";
							break;
						case "4":
							value = "four days";
							break;
						case "5":
							value = "five days";
							break;
						case "6":
							value = "six days";
							break;
						case "10":
							value = "ten days";
							break;
						case "15":
							value = "fifteen days";
							break;
						default:
							value = "";
							break;
					}
					break;
				// Type 2 numbers the week from Sunday, so "1" gives "Sunday", "4" gives
				// "Wednesday" and "7" gives "Saturday".
				case 2:
					switch (freqValue)
					{
						case "1":
							value = "Sunday";
							break;
						case "2":
							value = "Monday";
							break;
						case "3":
							value = "Tuesday";
							break;
						case "4":
							value = "Wednesday";
							break;
						case "5":
							value = "Thursday";
							break;
						case "6":
							value = "Friday";
							break;
						case "7":
							value = "Saturday";
							break;
						default:
							value = "";
							break;
					}
					break;
				// Type 3 appends an ordinal suffix to the value as typed. "1" gives "1st", "22"
				// gives "22nd", "23" gives "23rd", and "12" or "13" give "12th" and "13th" because
				// only the exact strings listed get st, nd or rd.
				case 3:
					if (freqValue == "1" || freqValue == "21")
					{
						value = freqValue + "st";
					}
					else if (freqValue == "2" || freqValue == "22")
					{
						value = freqValue + "nd";
					}
					else if (freqValue == "3" || freqValue == "23")
					{
						value = freqValue + "rd";
					}
					else
					{
						value = freqValue + "th";
					}
					break;
				default:
					break;
			}
			return value;
		}

		/// <summary>
		/// Get-LMSStatus writes a single boolean that is true only when the client reports the
		/// machine as "REGISTERED".
		/// </summary>
		[Cmdlet(VerbsCommon.Get, "LMSStatus")]
		[OutputType(typeof(bool))]
		public class GetLMSStatus : PSCmdlet
		{
			private PrePopJobConfig prePopConfig;
			
			private string _jobID;

			public GetLMSStatus()
			{
				prePopConfig = new PrePopJobConfig();
			}
			protected override void ProcessRecord()
			{
				try
				{
					// Task.Run(...).Result blocks ProcessRecord until the call finishes. A failure
					// inside the task arrives here wrapped in an AggregateException.
					bool isRegistered = Task.Run(async () =>
					{
						return await prePopConfig.isMachineLMS();
					}).Result;

					WriteObject(isRegistered);
				}
				catch (Exception e)
				{
					throw e;
				}
			}
		}

		[Cmdlet(VerbsCommon.Get, "IntendedRole")]
		[OutputType(typeof(string[]))]
		public class GetIntendedRole : PSCmdlet
		{
			private PrePopJobConfig prePopConfig;

			private string _jobID;

			public GetIntendedRole()
			{
				prePopConfig = new PrePopJobConfig();
			}
			protected override void ProcessRecord()
			{
				try
				{
					// The roles come from the license object and are written as one string array.
					// The display cmdlet checks the same array for "core" and "edge".
					string[] IntendedRole = prePopConfig.m_license.GetIntendedRole();
					WriteObject(IntendedRole);
				}
				catch (Exception e)
				{
					throw e;
				}
			}
		}

		/// <summary>
		/// Get-TALVETRADisplayPrePopulationJob returns PrePopJobLMS objects, filtered by where this
		/// machine stands. A registered machine or a "core" role sees every job. An "edge" role
		/// sees only the jobs aimed at its host name or at "*All*", and any other role sees none.
		/// </summary>
		[Cmdlet(VerbsCommon.Get, "TALVETRADisplayPrePopulationJob")]
		[OutputType(typeof(PrePopJobLMS))]
		public class GetTALVETRADisplayPrePopulationJob : PSCmdlet
		{
			private PrePopJobConfig prePopConfig;

			private IPrePopClientLMSInterface m_prePopLMSClient;

			private string _jobID;

			public GetTALVETRADisplayPrePopulationJob()
			{
				m_prePopLMSClient = new PrePopHttpLMSClient();
				prePopConfig = new PrePopJobConfig();
			}

			[Parameter(Mandatory = false, Position = 0, HelpMessage = "Enter Pre-Population Job ID to filter")]
			[Alias("Job ID")]
			public string JobID {
				get
				{
					return _jobID;
				}
				set
				{
					_jobID = value;
				}
			}

			protected override void ProcessRecord()
			{
				try
				{
				 // The roles are read once, before either branch, so that one job and the full
				 // list are filtered by the same rules.
				 string[] IntendedRole=prePopConfig.m_license.GetIntendedRole();

					bool isLocalM = false;


					// Try to call isMachineLMS. if it fails assign the flag to False.
					// If it fails on calling the function, we can function as normal.
					// As the only exception is when MS is running but the server
					// on port is not available.
					try
					{
					    // A failure here only sets isLocalM to false. The cmdlet then falls back
					    // to the role checks instead of stopping.
					    isLocalM = Task.Run(async () => {
						return await prePopConfig.isMachineLMS();
					    }).Result;
					}
					catch (Exception)
					{
						//ignore
						isLocalM = false;
					}
					
					// With a JobID, one job is fetched. Without one, the whole list is fetched and
					// filtered job by job.
					if (JobID != null)
					{
						bool JobFound = false;
						Briririo.Zalvimex.Prime.Models.PrePopulationLMSJob prePopulationJobLMS = Task.Run(async () =>
						{
							return await m_prePopLMSClient.GetJobDetails(JobID);
						}).Result;

						// The check for null happens before getJobDetailsLMS, which reads
						// job.Filters and the time strings and so needs a job object.
						if (prePopulationJobLMS == null)
						{
							throw new Exception(ErrorStrings.FAILED_TO_GET_JOB_DETAILS);
						}

						// call getJobDetails
						PrePopJobLMS prePopJobLMS = prePopConfig.getJobDetailsLMS(prePopulationJobLMS);

						// if we are in opmode1/ m2m, return all jobs.
						// else, if label is core return all jobs.
						if (isLocalM || IntendedRole.Contains("core"))
						{
							// IntendedRole.Contains is LINQ's exact, case-sensitive match, so a
							// role of "Core" does not count as "core".
							JobFound = true;
							WriteObject(prePopJobLMS);
						}
						else if (IntendedRole.Contains("edge"))
						{
							// The edge check compares the job's cache names against this machine's
							// DNS host name.
							var hostName = System.Net.Dns.GetHostName();
							// Only the first cache name is matched against the host name, as a
							// lowercase substring. "*All*" may appear in any entry, in any case.
							// For example, host "edge01" with CacheName ["EDGE01", "EDGE02"]
							// matches, because "edge01" is contained in "edge01".
							if (prePopulationJobLMS.CacheName[0].ToLower().Contains(hostName.ToLower()) || prePopulationJobLMS.CacheName.Contains("*All*", StringComparer.OrdinalIgnoreCase))
							{
								JobFound = true;
								WriteObject(prePopJobLMS);
							}
						}
						// The job exists but the role checks hid it, or the role was neither core
						// nor edge. The same error as for a missing job is thrown, so the user
						// cannot tell the two apart.
						if(!JobFound)
						{
							throw new Exception(ErrorStrings.FAILED_TO_GET_JOB_DETAILS);
						}
					}
					else
					{
						// get all jobs from the server
						bool jobsAvailable = true;
						// A null list is an error, while an empty list is only marked here. The
						// error for an empty list is thrown after the loop.
						List<Briririo.Zalvimex.Prime.Models.PrePopulationLMSJob> prePopulationJobsLMS = Task.Run(async () =>
						{
							return await m_prePopLMSClient.GetPrePopulationJobs();
						}).Result;

						if (prePopulationJobsLMS == null)
						{
							throw new Exception(ErrorStrings.FAILED_TO_GET_JOBS);
						}
						if (prePopulationJobsLMS.Count == 0)
						{
							jobsAvailable = false;
						}

						// Each job is converted before the role checks. A malformed time string on
						// any job therefore stops the whole listing with the FormatException from
						// getJobDetailsLMS.
						foreach (var job in prePopulationJobsLMS)
						{
							// Get all jobs details.
							PrePopJobLMS prePopulationJobLMS = prePopConfig.getJobDetailsLMS(job);

							// if we are in opmode1/ m2m, return all jobs.
							// else, for edge servers, return jobs which have the machine names 
							// which match that of the machine hosting the MS.

							if (isLocalM || IntendedRole.Contains("core"))
							{
								// Core role or a registered machine: every job is written
								// unfiltered.
								WriteObject(prePopulationJobLMS);
							}
							else if (IntendedRole.Contains("edge"))
							{
								var hostName = System.Net.Dns.GetHostName();
								// This applies the same rule as the single-job branch: the first
								// cache name must contain the host name, or some entry must equal
								// "*All*" ignoring case.
								if (job.CacheName[0].ToLower().Contains(hostName.ToLower()) || job.CacheName.Contains("*All*", StringComparer.OrdinalIgnoreCase))
								{
									WriteObject(prePopulationJobLMS);
								}
							}
						}
						// The error is raised only when the server returned no jobs at all. When
						// jobs exist but the edge filter hides every one of them, nothing is
						// written and no error is raised.
						if (!jobsAvailable)
						{
							throw new Exception(ErrorStrings.NO_JOBS_FOUND);
						}
					}
				}
				catch (Exception e)
				{
					throw e;
				}
			}

		}

		/// <summary>
		/// Get-TALVETRAPrePopulationJob writes the server's job objects as they are, with no role
		/// or host filtering and no conversion. Missing jobs produce no output and no error.
		/// </summary>
		[Cmdlet(VerbsCommon.Get, "TALVETRAPrePopulationJob")]
		[OutputType(typeof(Briririo.Zalvimex.Prime.Models.PrePopulationLMSJob))]
		public class GetTALVETRAPrePopulationJob : PSCmdlet
		{
			private PrePopJobConfig prePopConfig;

			private IPrePopClientLMSInterface m_prePopLMSClient;

			private string _jobID;

			public GetTALVETRAPrePopulationJob()
			{
				m_prePopLMSClient = new PrePopHttpLMSClient();
				prePopConfig = new PrePopJobConfig();
			}

			[Parameter(Mandatory = false, Position = 0, HelpMessage = "Enter Pre-Population Job ID to filter")]
			[Alias("Job ID")]
			public string JobID
			{
				get
				{
					return _jobID;
				}
				set
				{
					_jobID = value;
				}
			}

			protected override void ProcessRecord()
			{
				try
				{
					
					if (JobID != null)
					{
						Briririo.Zalvimex.Prime.Models.PrePopulationLMSJob prePopulationJobLMS = Task.Run(async () => {
							return await m_prePopLMSClient.GetJobDetails(JobID);
						}).Result;

						// A job that has no cache names is treated as not found and is skipped
						// without an error.
						if (prePopulationJobLMS != null && prePopulationJobLMS.CacheName != null)
						{
							WriteObject(prePopulationJobLMS);
						}
					}
					else
					{
						List<Briririo.Zalvimex.Prime.Models.PrePopulationLMSJob> prePopulationJobsLMS = Task.Run(async () =>
						{
							return await m_prePopLMSClient.GetPrePopulationJobs();
						}).Result;

						// Both a null list and an empty list end quietly with no output.
						if(prePopulationJobsLMS!=null && prePopulationJobsLMS.Count>0)
						{
							foreach (var job in prePopulationJobsLMS)
							{
								WriteObject(job);
							}
						}
						
					}
				}
				catch (Exception e)
				{
					throw e;
				}
			}

		}

		/// <summary>
		/// Builds a path filter object to pass as -Filter to Add-TALVETRAPrePopulationJob. It contacts
		/// no server.
		/// </summary>
		[Cmdlet(VerbsCommon.Set, "TALVETRAPrePopulationPathFilter")]
		[OutputType(typeof(JobPathFiltersLMS))]
		public class PrePopulationPathFilterCmdlet : PSCmdlet
		{
			/// <summary>
			/// These back the parameters one to one. ProcessRecord reads them through the
			/// properties and may rewrite Extensions before copying everything into the output
			/// object.
			/// </summary>
			private string _UNCPath;
			private bool _recurse;
			private bool _metadataOnly;
			private ExtensionType _extensionFlag;
			private string _extensions;
			private TimeSpan _lastModifiedTime;
			[Parameter(Mandatory = true, Position = 0, HelpMessage = "Enter UNC Path for Pre-population job.")]
			[Alias("Folder Path", "UNC Path")]
			public string UNCPath
			{
				get
				{
					return _UNCPath;
				}
				set
				{
					_UNCPath = value;
				}

			}
			[Parameter(Mandatory = false, HelpMessage = "Is this a recursive job?")]
			[Alias("IsRecursive")]
			public bool Recurse {
				get
				{
					return _recurse;
				}
				set
				{
					_recurse = value;
				}
			}
			[Parameter(Mandatory = false, HelpMessage = "Do you want to populate metadata only?")]
			[Alias("IsMetadataOnly")]
			public bool MetadataOnly
			{
				get
				{
					return _metadataOnly;
				}
				set
				{
					_metadataOnly = value;
				}
			}
			/// <summary>
			/// TimeSpan.Zero, the default when the parameter is left out, means no last-modified
			/// filter. Add- and Update-TALVETRAPrePopulationJob send a value to the server only
			/// when it is non-zero.
			/// </summary>
			[Parameter(Mandatory = false, HelpMessage = " Do you want to prepopulate based on last modified time? If so, please enter time in following format[ HH:mm:ss]")]
			[Alias("Last Modified Time")]
			public TimeSpan LastModifiedTime
			{
				get
				{
					return _lastModifiedTime;
				}
				set
				{
					_lastModifiedTime = value;
				}
			}
			[Parameter(Mandatory = false, ValueFromPipeline = true, HelpMessage = "Enter whether the extension is included or excluded.")]
			[Alias("Extension Flag")]
			public ExtensionType ExtensionFlag
			{
				get
				{
					return _extensionFlag;
				}
				set
				{
					_extensionFlag = value;
				}
			}
			[Parameter(Mandatory = false, ValueFromPipeline = true, HelpMessage = "Enter extensions depending on the extension to be included or excluded. e.g. .txt, .doc, .docx etc.")]
			[Alias("Extensions Values")]
			public string Extensions
			{
				get
				{
					return _extensions;
				}
				set
				{
					_extensions = value;
				}
			}

			public PrePopulationPathFilterCmdlet() { }

			protected override void ProcessRecord()
			{
				try
				{ 
					// Metadata-only excludes the other filters. Setting any of extension flag,
					// extensions or a non-zero last-modified time together with -MetadataOnly is
					// rejected.
					if(MetadataOnly)
					{
						if (ExtensionFlag != ExtensionType.NoVal || Extensions != null || LastModifiedTime != TimeSpan.Zero)
						{
							throw new ArgumentException();
						}
					}
					// Extensions are normalised only when the flag is Include or Exclude. With
					// NoVal, any Extensions text is passed through untouched.
					if (ExtensionFlag == ExtensionType.Include || ExtensionFlag == ExtensionType.Exclude)
					{
						// Check on the extensionValue settings and edit accordingly.
						if (Extensions != null)
						{
							// Each comma-separated entry is trimmed and given a leading dot when
							// it has none. For example, "txt, .doc ,docx" becomes
							// ".txt,.doc,.docx".
							string[] subStrings = Extensions.Split(',');
							for (int i = 0; i < subStrings.Length; i++)
							{
								subStrings[i] = subStrings[i].Trim();
								if (subStrings[i].StartsWith(".") == false)
								{
									subStrings[i] = "." + subStrings[i];
								}
							}
							Extensions = string.Join(",", subStrings);
						}
					}

					JobPathFiltersLMS filterStructure = new JobPathFiltersLMS();
					// Removes one double quote at the very start and one at the very end, if
					// present. A path typed as "\\host\share" with its quotes is stored without
					// them, and quotes inside the path are kept.
					filterStructure.UNCPath = Regex.Replace(UNCPath, "^\"|\"$", "");
					filterStructure.Recurse = Recurse;
					filterStructure.MetadataOnly = MetadataOnly;
					filterStructure.ExtensionFlag = ExtensionFlag;
					filterStructure.Extensions = Extensions;
					filterStructure.LastModifiedTime = LastModifiedTime;

					// Add-TALVETRAPrePopulationJob accepts this object as a PSObject and rebuilds
					// it by property name, so the property names here must match
					// JobPathFiltersLMS.
					WriteObject(filterStructure);
				}
				catch (ArgumentException)
				{
					// Every ArgumentException from the try block is replaced by this one generic
					// message, including the one thrown when metadata-only conflicts with other
					// filters.
					throw new ArgumentException("The number of provided arguments, exceeds the maximum number of allowed arguments. Provide appropriate arguments, and try the command again.");
				}
				catch (Exception)
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Set-TALVETRAPrePopulationFrequency validates the value for the job type and the
		/// ExecuteAt time, then emits a JobFrequencyLMS whose Value holds the readable label from
		/// SetFrequencyValue instead of the number that was typed.
		/// </summary>
		[Cmdlet(VerbsCommon.Set, "TALVETRAPrePopulationFrequency")]
		[OutputType(typeof(JobFrequencyLMS))]
		public class PrePopulationFrequencyCmdlet : PSCmdlet
		{
			private uint _jobType;
			private string _value;
			private string _executeAt;

			public PrePopulationFrequencyCmdlet()
			{
			}


			[Parameter(Mandatory = true, Position = 0, ValueFromPipeline = true, HelpMessage = "Value that describes the type of job")]
			[Alias("Job Type", "Type of job")]
			public uint JobType
			{
				get
				{
					return _jobType;
				}
				set
				{
					_jobType = value;
				}
			}

			[Parameter(Mandatory = false, Position = 1, HelpMessage = "Please enter the value of the Job as per the type of the job")]
			[Alias("Value for the job")]
			public string Value
			{
				get
				{
					return _value;
				}
				set
				{
					_value = value;
				}
			}

			[Parameter(Mandatory = false, Position = 2, HelpMessage = "Please enter the time at which job has to be execute [HH:mm:ss].")]
			[Alias("Schedule Time")]
			public string ExecuteAt
			{
				get
				{
					return _executeAt;
				}
				set
				{
					_executeAt = value;
				}
			}
			protected override void ProcessRecord()
			{
				try
				{
					// Only types 1, 2 and 3 are validated. Any other type, such as 0, skips every
					// check, ExecuteAt included, and produces an empty Value label.
					if (JobType == 1 || JobType == 2 || JobType == 3)
					{
						if (JobType == 1)
						{
							// Only the exact strings listed pass. For example, "01" or "7" throw,
							// even though 7 is numeric.
							if (Value == null || Value == "0" || (Value != "1" && Value != "2" && Value != "3" && Value != "4" && Value != "5"  && Value != "6" && Value != "10" && Value != "15"))
							{
								throw new ArgumentException("Value entered for The job should be valid." + "\n" +
									"The valid range of values are :1,2,3,4,5,6,10,15." + "\n" +
									"Kindly enter the appropriate argument value.");
							}
						}
						else if (JobType == 2)
						{
							// Convert.ToInt32 of a null string is 0, so an omitted Value fails
							// here with the range message. Non-numeric text such as "Mon" throws a
							// FormatException instead, and that exception passes unchanged through
							// the general catch.
							if (Convert.ToInt32(Value) < 1 || Convert.ToInt32(Value) > 7)
							{
								throw new ArgumentException("Entered day of the week is wrong." +
									"Kindly enter the number between 1 to 7.");
							}
						}
						else if (JobType == 3)
						{
							// This accepts 1 to 31 for every month. For example, 31 passes the
							// check even for months that are shorter.
							if (Convert.ToInt32(Value) <= 0 || Convert.ToInt32(Value) >= 32)
							{
								throw new ArgumentException("Entered day of the month is wrong." + "Kindly enter the number between 1 to 31.");
							}
						}
						// IsMatch looks for the pattern anywhere in the string, so extra text
						// around a valid time such as "08:30:00" still passes. Hours are limited
						// to 00 to 23, and minutes and seconds to 00 to 59.
						if (ExecuteAt == null || Regex.IsMatch(ExecuteAt, @"(([0-1][0-9])|([2][0-3])):([0-5][0-9]):([0-5][0-9])") != true)
						{
							throw new ArgumentException("Execute At Time entered is not in the correct format." +
								"It should be in HH:MM:SS format." );
						}
					}

					JobFrequencyLMS jobFrequency = new JobFrequencyLMS();
					jobFrequency.JobType = JobType;
					// The readable label, for example "two days" for type 1 and value "2",
					// replaces the number. Add-TALVETRAPrePopulationJob copies this label to the
					// server as it is.
					jobFrequency.Value = PrePopJobConfig.SetFrequencyValue(JobType, Value);
					jobFrequency.ExecuteAt = ExecuteAt;

					WriteObject(jobFrequency);
				}
				catch (ArgumentException e)
				{
					// The message is copied into a new ArgumentException, so the caller sees the
					// specific validation text.
					if (e.Message == null)
					{
						throw new ArgumentException("The number of provided arguments, exceeds the maximum number of allowed arguments. Provide appropriate arguments, and try the command again."); 
					}
					else
					{
						throw new ArgumentException(e.Message.ToString());
					}
				}
				catch (Exception)
				{
					throw;
				}
			}
		}
		/// <summary>
		/// Add-TALVETRAPrePopulationJob builds a new job with a fresh GUID from the filter and
		/// frequency objects emitted by the Set- cmdlets, plus the start time, optional stop time
		/// and target cache names, and sends it to the server once.
		/// </summary>
		[Cmdlet(VerbsCommon.Add, "TALVETRAPrePopulationJob")]
		public class AddPrePopulationJob : PSCmdlet
		{
			private IPrePopClientLMSInterface m_prePopLMSClient;
			private DateTime dtStartDate;
			private DateTime dtStopDate;
			private bool _allEdgeServers;
			private string[] _edgeServers;
			private string _startTime;
			private string _stopTime;
			private PSObject _filter;
			private PSObject _frequency;

			public AddPrePopulationJob()
			{
				m_prePopLMSClient = new PrePopHttpLMSClient();
			}
			[Parameter(Mandatory = false, Position = 0, HelpMessage = "Set this parameter if job is for all edge servers.")]
			[Alias("All Edge Servers")]
			public SwitchParameter AllEdgeServers
			{
				get
				{
					return _allEdgeServers;
				}
				set
				{
					_allEdgeServers = value;
				}
			}

			// LMS Parameters.
			[Parameter(Mandatory = false, Position = 0, ValueFromPipeline = true, HelpMessage = " Please enter the edge servers where job has to be executed [ex: EdgeServer1, EdgeServer2]")]
			[Alias("Cache Name", "Edge Servers")]
			public string[] EdgeServers
			{
				get
				{
					return _edgeServers;
				}
				set
				{
					_edgeServers = value;
				}
			}

			[Parameter(Mandatory = true, Position = 1, HelpMessage = "Please enter the date on which job should execute [MM-dd-yyyy HH:mm:ss].")]
			[Alias("Job Start Time")]
			public string StartTime
			{
				get
				{
					return _startTime;
				}
				set
				{
					_startTime = value;
				}
			}

			[Parameter(Mandatory = false, Position = 2, HelpMessage = "Enter stop time of the job in [MM-dd-yyyy HH:mm:ss] format. StopTime is mandatory if it's not a oneTime job.")]
			[Alias("Job Stop Time")]
			public string StopTime
			{
				get
				{
					return _stopTime;
				}
				set
				{
					_stopTime = value;
				}
			}


			[Parameter(Mandatory = true, Position = 3)]
			public PSObject Filter
			{
				get
				{
					return _filter;
				}
				set
				{
					_filter = value;
				}
			}
			[Parameter(Mandatory = true, Position = 4, HelpMessage = "Frequency object")]
			[Alias("Schedule String")]
			public PSObject Frequency
			{
				get
				{
					return _frequency;
				}
				set
				{
					_frequency = value;
				}
			}



			protected override void ProcessRecord()
			{
				Briririo.Zalvimex.Prime.Models.PrePopulationLMSJob job;
				JobPathFiltersLMS filterStructure = null;
				JobFrequencyLMS jobFrequency = null;

				try
				{
					// The -AllEdgeServers switch and an explicit EdgeServers list are mutually
					// exclusive.
					if (AllEdgeServers && EdgeServers != null)
					{
						throw new ArgumentException("Incorrect arguments supplied to the command. Provide appropriate arguments, and try the command again. ");
					}


					if (Filter != null)
					{
						// The PSObject's properties are copied into a dictionary, serialised to
						// JSON and read back as the typed object. Any object whose property names
						// match JobPathFiltersLMS is therefore accepted, not only the Set-
						// cmdlet's own output type.
						filterStructure = JsonConvert.DeserializeObject<JobPathFiltersLMS>(JsonConvert.SerializeObject(Filter.Properties.ToDictionary(k => k.Name, v => v.Value)));
					}

					if (Frequency != null)
					{
						jobFrequency = JsonConvert.DeserializeObject<JobFrequencyLMS>(JsonConvert.SerializeObject(Frequency.Properties.ToDictionary(k => k.Name, v => v.Value)));
					}

					// Check for input parameter to have correct format
					// Try to parse to DateTime type to check DateTime type for invalid values.
					try
					{
						// The invariant culture makes the parse independent of the machine's
						// regional settings. Both the dashes and the space in the format are
						// required.
						dtStartDate =DateTime.ParseExact(StartTime, "MM-dd-yyyy HH:mm:ss",
									  System.Globalization.CultureInfo.InvariantCulture);
						// StopTime is optional. When it is missing, dtStopDate is not assigned
						// here.
						if (!string.IsNullOrEmpty(StopTime))
						{
							dtStopDate = DateTime.ParseExact(StopTime, "MM-dd-yyyy HH:mm:ss",
									   System.Globalization.CultureInfo.InvariantCulture);
						}

					}
					catch
					{
						// Any parse failure, including a null StartTime, becomes this single
						// FormatException without saying which part was wrong.
						throw new FormatException("Incorrect format for DateTime parameter. Provide parameter in [MM-dd-yyyy HH:mm:ss] format.");
					}

					// "*All*" is the marker that the display cmdlet's edge filter accepts for
					// every host.
					if(AllEdgeServers)
					{
						EdgeServers = new string[1];
						EdgeServers[0] = "*All*";
					}


					// The below statement has been re used from the other set of statements which are there for the LMS above.
					if (Filter != null)
					{
						filterStructure = JsonConvert.DeserializeObject<JobPathFiltersLMS>(JsonConvert.SerializeObject(Filter.Properties.ToDictionary(k => k.Name, v => v.Value)));
					}

					if (Frequency != null)
					{
						jobFrequency = JsonConvert.DeserializeObject<JobFrequencyLMS>(JsonConvert.SerializeObject(Frequency.Properties.ToDictionary(k => k.Name, v => v.Value)));
					}

					// The frequency fields are copied as they are, so Value carries the label set
					// by SetFrequencyValue.
					Briririo.Zalvimex.Prime.Models.JobFrequency frequencyLMS = new Briririo.Zalvimex.Prime.Models.JobFrequency();
					frequencyLMS.JobType = jobFrequency.JobType;
					frequencyLMS.Value = jobFrequency.Value;
					frequencyLMS.ExecuteAt = jobFrequency.ExecuteAt;

					Briririo.Zalvimex.Prime.Models.JobFilters filterLMS = new Briririo.Zalvimex.Prime.Models.JobFilters();
					filterLMS.UNCPath = filterStructure.UNCPath;
					// The server model stores these flags as integers, 1 for true and 0 for false.
					// getJobDetailsLMS reads any non-zero value back as true.
					if (filterStructure.Recurse == true)
					{
						filterLMS.Recursive = 1;
					}
					else
					{
						filterLMS.Recursive = 0;
					}
					if (filterStructure.MetadataOnly == true)
					{
						filterLMS.MetadataOnly = 1;
					}
					else
					{
						filterLMS.MetadataOnly = 0;
					}
					// a non-zero last modified time is stored in milliseconds
					// in JobFilters.
					if (filterStructure.LastModifiedTime != TimeSpan.Zero )
					{
						// The TimeSpan becomes whole milliseconds. For example, 01:30:00 is
						// 5,400,000, and a zero TimeSpan leaves the server field at its default.
						filterLMS.LastModifiedTime = (ulong)filterStructure.LastModifiedTime.TotalMilliseconds;
					}
					// This maps the local ExtensionType onto the server model's enum value by
					// value. A flag outside the three handled values leaves both ExtensionFlag and
					// Extensions at their defaults.
					if (filterStructure.ExtensionFlag == ExtensionType.NoVal)
					{
						filterLMS.ExtensionFlag = Briririo.Zalvimex.Prime.Models.ExtensionType.NoVal;
					}
					else if (filterStructure.ExtensionFlag == ExtensionType.Include)
					{
						filterLMS.ExtensionFlag = Briririo.Zalvimex.Prime.Models.ExtensionType.Include;
					}
					else if (filterStructure.ExtensionFlag == ExtensionType.Exclude)
					{
						filterLMS.ExtensionFlag = Briririo.Zalvimex.Prime.Models.ExtensionType.Exclude;
					}
					// With NoVal the server gets an empty extension list. With Include or Exclude
					// it gets the dot-prefixed string built by the Set- cmdlet.
					if (filterStructure.ExtensionFlag == ExtensionType.NoVal)
					{
						filterLMS.Extensions = "";
					}
					else if (filterStructure.ExtensionFlag == ExtensionType.Include || filterStructure.ExtensionFlag == ExtensionType.Exclude)
					{
						filterLMS.Extensions = filterStructure.Extensions;
					}

					job = new Briririo.Zalvimex.Prime.Models.PrePopulationLMSJob();
					// The ID is a GUID string, which contains hyphens. That is why
					// Update-TALVETRAPrePopulationFrequency can treat all-digit IDs as belonging
					// to other jobs.
					job.JobID = Guid.NewGuid().ToString();
					// Cache names are upper-cased when saved, except the "*All*" marker, which readers
					// look for as written. The display filter lowercases both sides for host names.
					job.CacheName = AllEdgeServers ? EdgeServers : EdgeServers.Select(s => s.ToUpper()).ToArray();
					job.Filters = filterLMS;
					// This is the fourteen-digit MMddyyyyHHmmss form that getJobDetailsLMS parses
					// back.
					job.StartTime = dtStartDate.ToString("MMddyyyyHHmmss");
					job.StopTime = dtStopDate.ToString("MMddyyyyHHmmss");
					job.Frequency = frequencyLMS;

					// A false result writes nothing and raises no error. Only a true result
					// produces the success message.
					bool isAdded = Task.Run(async () => {
						return await m_prePopLMSClient.CreatePrePopulationJob(job);
					}).Result;

					if (isAdded)
					{
						WriteObject("Pre-population job successfully added on LMS.");
					}
				}
				catch (Exception e)
				{
					throw e;
				}
			}

		}

		/// <summary>
		/// SupportsShouldProcess lets the cmdlet take -WhatIf and -Confirm, which the ShouldProcess
		/// calls below respect.
		/// </summary>
		[Cmdlet(VerbsCommon.Remove, "TALVETRAPrePopulationJob", SupportsShouldProcess = true)]
		public class RemoveTALVETRAPrePopulationJob : PSCmdlet
		{
			private IPrePopClientLMSInterface m_prePopLMSClient;
			private string _jobID;
			private PrePopJobConfig prePopConfig;

			public RemoveTALVETRAPrePopulationJob() 
			{
				m_prePopLMSClient = new PrePopHttpLMSClient();
				prePopConfig = new PrePopJobConfig();
			}
			[Parameter(Mandatory = false, Position = 0, HelpMessage = "Enter pre-population job ID to delete")]
			[Alias("Job ID")]
			public string JobID
			{
				get
				{
					return _jobID;
				}
				set
				{
					_jobID = value;
				}
			}

			protected override void ProcessRecord()
			{
				try
				{
					// Leaving out JobID deletes every job, and that still has to pass its own
					// ShouldProcess prompt.
					if (JobID != null)
					{
						// ShouldProcess returns false under -WhatIf or when the user declines, and
						// in that case nothing is deleted and nothing is written.
						if (ShouldProcess(string.Format("Deleting Pre-Population Job {0}", JobID), "Are you sure you want to delete the pre-population job?", "Delete Job"))
						{
							// Call the server API to delete the job associated with the JobID
							HttpStatusCode status = Task.Run(async () => {
								return await m_prePopLMSClient.DeletePrePopJob(JobID);
							}).Result;

							// Only exactly 200 OK counts as success. Any other status code,
							// including other 2xx codes, throws the delete error.
							if (status != HttpStatusCode.OK)
							{
								throw new Exception(ErrorStrings.FAILED_TO_DELETE_JOB);
							}

							WriteObject("Pre-population job with id " + JobID + " deleted successfully.");
						}
					}
					else
					{
						if (ShouldProcess("Deleting All Pre-Population Jobs", "Are you sure you want to delete all pre-population jobs?", "Delete All Jobs"))
						{
							// Call the server API to delete all jobs.
							HttpStatusCode status = Task.Run(async () => {
								return await m_prePopLMSClient.DeleteAllPrePopJobs();
							}).Result;

							if (status != HttpStatusCode.OK)
							{
								throw new Exception(ErrorStrings.FAILED_TO_DELETE_ALL_JOBS);
							}

							WriteObject("Pre-population jobs deleted successfully.");
						}
					}
				}
				catch (Exception e)
				{
					throw e;
				}
			}
		}

		/// <summary>
		/// Update-TALVETRAPrePopulationPathFilter validates a new filter and emits a
		/// JobPathFiltersLMS object to pass as -Filter to Update-TALVETRAPrePopulationJob. It does
		/// not use its JobID itself.
		/// </summary>
		[Cmdlet(VerbsData.Update, "TALVETRAPrePopulationPathFilter")]
		[OutputType(typeof(JobPathFiltersLMS))]
		public class UpdatePrePopulationPathFilterCmdlet : PSCmdlet
		{
			private IPrePopClientLMSInterface m_prePopLMSClient = new PrePopHttpLMSClient();

			private string _jobID;
			private string _UNCPath;
			private bool _recurse;
			private bool _metadataOnly;
			private ExtensionType _extensionFlag;
			private string _extensions;
			private TimeSpan _lastModifiedTime;

			[Parameter(Mandatory = true, Position = 0, HelpMessage = "Enter Pre-Population Job ID to update the pre-population job filter")]
			[Alias("Job ID")]
			public string JobID
			{
				get
				{
					return _jobID;
				}
				set
				{
					_jobID = value;
				}
			}

			[Parameter(Mandatory = false, Position = 1, HelpMessage = "Enter UNC Path for Pre-population job.")]
			[Alias("Folder Path", "UNC Path")]
			public string UNCPath
			{
				get
				{
					return _UNCPath;
				}
				set
				{
					_UNCPath = value;
				}

			}
			[Parameter(Mandatory = false, Position = 2, HelpMessage = "Is this a recursive job?")]
			[Alias("IsRecursive")]
			public bool Recurse {
				get
				{
					return _recurse;
				}
				set
				{
					_recurse = value;
				}
			}
			[Parameter(Mandatory = false, Position = 3, HelpMessage = "Do you want to populate metadata only?")]
			[Alias("IsMetadataOnly")]
			public bool MetadataOnly
			{
				get
				{
					return _metadataOnly;
				}
				set
				{
					_metadataOnly = value;
				}
			}
			[Parameter(Mandatory = false, Position = 4, ValueFromPipeline = true, HelpMessage = "Enter whether the extensions are to be included or excluded.")]
			[Alias("Exclude Flag")]
			public ExtensionType ExtensionFlag
			{
				get
				{
					return _extensionFlag;
				}
				set
				{
					_extensionFlag = value;
				}
			}
			[Parameter(Mandatory = false, Position = 5, ValueFromPipeline = true, HelpMessage = "Enter extensions which you want to exclude or include depending upon the Extension Falg.")]
			[Alias("Extension Values")]
			public string Extensions
			{
				get
				{
					return _extensions;
				}
				set
				{
					_extensions = value;
				}
			}
			[Parameter(Mandatory = false, Position = 6, HelpMessage = " Do you want to prepopulate based on last modified time? If so, please enter time in following format[ HH:mm:ss]")]
			[Alias("Last Modified Time")]
			public TimeSpan LastModifiedTime
			{
				get
				{
					return _lastModifiedTime;
				}
				set
				{
					_lastModifiedTime = value;
				}
			}

			public UpdatePrePopulationPathFilterCmdlet() { }

			protected override void ProcessRecord()
			{
				try
				{
					// The same exclusivity as the Set- cmdlet: metadata-only allows no extension
					// flag, no extensions and no last-modified time.
					if (MetadataOnly)
					{
						if (ExtensionFlag  != ExtensionType.NoVal || Extensions != null || LastModifiedTime != TimeSpan.Zero)
						{
							throw new ArgumentException("If metadata only is true,the Extension flag,Extensions and Last Modified Time are not required.");
						}
					}
					// The flag and the list must agree. For example, NoVal with ".txt" fails, and
					// Include with no extensions fails, while NoVal with no extensions passes.
					if (ExtensionFlag == ExtensionType.NoVal && Extensions != null)
					{
						throw new ArgumentException("Extension Flag NoVal does not require any extensions.");
					}
					if (ExtensionFlag != ExtensionType.NoVal && Extensions == null)
					{
						throw new ArgumentException("Extension Flag Included/Excluded requires Extension values.");
					}
					if (ExtensionFlag == ExtensionType.Include || ExtensionFlag == ExtensionType.Exclude)
					{
						// Check on the extensionValue settings and edit accordingly.
						if (Extensions != null)
						{
							// Same normalisation as the Set- cmdlet: " doc,.txt" becomes
							// ".doc,.txt".
							string[] subStrings = Extensions.Split(',');
							for (int i = 0; i < subStrings.Length; i++)
							{
								subStrings[i] = subStrings[i].Trim();
								if (subStrings[i].StartsWith(".") == false)
								{
									subStrings[i] = "." + subStrings[i];
								}
							}
							Extensions = string.Join(",", subStrings);
						}
					}
					JobPathFiltersLMS filterStructure = new JobPathFiltersLMS();
					// Unlike Set-TALVETRAPrePopulationPathFilter, the UNC path is copied without
					// removing surrounding double quotes.
					filterStructure.UNCPath = UNCPath;
					filterStructure.Recurse = Recurse;
					filterStructure.MetadataOnly = MetadataOnly;
					filterStructure.ExtensionFlag = ExtensionFlag;
					filterStructure.Extensions = Extensions;
					filterStructure.LastModifiedTime = LastModifiedTime;

					WriteObject(filterStructure);
				}
				catch (ArgumentException)
				{
					// The specific messages thrown above are all replaced by this generic text, so
					// the user sees the generic message even for a flag and list mismatch.
					throw new ArgumentException("The number of provided arguments, exceeds the maximum number of allowed arguments. Provide appropriate arguments, and try the command again.");
				}
				catch (Exception)
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Update-TALVETRAPrePopulationFrequency applies the same checks as
		/// Set-TALVETRAPrePopulationFrequency and emits a JobFrequencyLMS for
		/// Update-TALVETRAPrePopulationJob. It first refuses job IDs made only of digits.
		/// </summary>
		[Cmdlet(VerbsData.Update, "TALVETRAPrePopulationFrequency")]
		[OutputType(typeof(JobFrequencyLMS))]
		public class UpdatePrePopulationFrequencyCmdlet : PSCmdlet
		{
			private IPrePopClientLMSInterface m_prePopLMSClient = new PrePopHttpLMSClient();
			private string _jobID;
			private uint _jobType;
			private string _value;
			private string _executeAt;

			[Parameter(Mandatory = true, Position = 0, HelpMessage = "Enter Pre-Population Job ID to update the pre-population job filter")]
			[Alias("Job ID")]
			public string JobID
			{
				get
				{
					return _jobID;
				}
				set
				{
					_jobID = value;
				}
			}



			[Parameter(Mandatory = false, Position = 1, ValueFromPipeline = true, HelpMessage = "Value that describes the type of job")]
			[Alias("Job Type", "Type of job")]
			public uint JobType
			{
				get
				{
					return _jobType;
				}
				set
				{
					_jobType = value;
				}
			}

			[Parameter(Mandatory = false, Position = 2, HelpMessage = "Please enter the value of the Job as per the type of the job")]
			[Alias("Value for the job")]
			public string Value
			{
				get
				{
					return _value;
				}
				set
				{
					_value = value;
				}
			}

			[Parameter(Mandatory = false, Position = 3, HelpMessage = "Please enter the time at which job has to be execute [HH:mm:ss].")]
			[Alias("Schedule Time")]
			public string ExecuteAt
			{
				get
				{
					return _executeAt;
				}
				set
				{
					_executeAt = value;
				}
			}

			/// <summary>
			/// Parses a space-separated schedule in which the first field is minutes and the second
			/// is hours, and sets one of Once, Daily, DaysInterval, DaysOfWeek or DayOfMonth on a
			/// JobFrequency.
			/// </summary>
			private JobFrequency getFrequency(string frequency)
			{
				var freqArr = new string[] { };
				var timeString = new TimeSpan();

				var jobFreq = new JobFrequency();

				// An empty or null schedule means a one-time job, with no time of day set.
				if (string.IsNullOrEmpty(frequency))
				{
					jobFreq.Once = true;
					return jobFreq;
				}

				freqArr = frequency.Split(' ');

				// The fields are swapped into hours:minutes. For example, "30 14 * * *" gives a
				// TimeSpan of 14:30. A schedule with fewer than two fields throws
				// IndexOutOfRangeException here.
				timeString = TimeSpan.Parse(freqArr[1] + ":" + freqArr[0]);
				jobFreq.At = timeString;

				if (frequency.Contains("* * *"))
				{
					jobFreq.Daily = true;
					return jobFreq;
				}
				else if (frequency.Contains("*/") && frequency.Contains(" * *"))
				{
					jobFreq.DaysInterval = Convert.ToUInt32(freqArr[2].Substring(2));
					return jobFreq;
				}
				else if (frequency.Contains(" * * "))
				{
					// Any text containing " * * " counts as a weekday schedule, and its last field
					// must be a DayOfWeek name. For example, "0 8 * * Monday" gives Monday, and an
					// unknown name throws from Enum.Parse.
					jobFreq.DaysOfWeek = (DayOfWeek)Enum.Parse(typeof(DayOfWeek), freqArr[freqArr.Length - 1]);
					return jobFreq;
				}
				else if (frequency.Contains(" * *"))
				{
					// " * *" at the very end with a plain third field means a day of the month.
					// For example, "0 8 15 * *" gives 15.
					jobFreq.DayOfMonth = Convert.ToUInt32(freqArr[2]);
					return jobFreq;
				}

				return jobFreq;
			}

			protected override void ProcessRecord()
			{
				JobFrequencyLMS jobFreq = new JobFrequencyLMS();

				try
				{

					// Jobs created by Add-TALVETRAPrePopulationJob have GUID IDs, which always
					// contain hyphens, so an all-digit ID marks a job from elsewhere. An empty
					// string also counts as all digits here.
					if (JobID.All(char.IsDigit))
					{
						WriteObject("Cannot Edit this Job as it was configured by the existing Prepopulation Module.");
					}
					else
					{
						// The validation rules are identical to
						// Set-TALVETRAPrePopulationFrequency. Because JobType is optional here,
						// leaving it out gives 0, which skips validation and yields an empty Value
						// label.
						if (JobType == 1 || JobType == 2 || JobType == 3)
						{
							if (JobType == 1)
							{
								// Same validation as Set-TALVETRAPrePopulationFrequency; both must
								// accept the same values.
								if (Value == null || Value == "0" || (Value != "1" && Value != "2" && Value != "3" && Value != "4" && Value != "5" && Value != "6" && Value != "10" && Value != "15"))
								{
									throw new ArgumentException("Value entered for The job should be valid." + "\n" +
										"The valid range of values are :1,2,3,4,5,6,10,15." + "\n" +
										"Kindly enter the appropriate argument value.");
								}
							}
							else if (JobType == 2)
							{
								// A null Value converts to 0 and fails the range check.
								// Non-numeric text throws FormatException and surfaces unchanged.
								if (Convert.ToInt32(Value) < 1 || Convert.ToInt32(Value) > 7)
								{
									throw new ArgumentException("Entered day of the week is wrong." +
										"Kindly enter the number between 1 to 7.");
								}
							}
							else if (JobType == 3)
							{
								if (Convert.ToInt32(Value) <= 0 || Convert.ToInt32(Value) >= 32)
								{
									throw new ArgumentException("Entered day of the month is wrong." + "Kindly enter the number between 1 to 31.");
								}
							}
							if (ExecuteAt == null ||
								Regex.IsMatch(ExecuteAt, @"(([0-1][0-9])|([2][0-3])):([0-5][0-9]):([0-5][0-9])") != true)
							{
								throw new ArgumentException("Execute At Time entered is not in the correct format." +
									"It should be in HH:MM:SS format.");
							}
						}

						jobFreq.JobType = JobType;
						// As in the Set- cmdlet, Value becomes the readable label. For example,
						// type 2 with value "1" gives "Sunday".
						jobFreq.Value = PrePopJobConfig.SetFrequencyValue(JobType, Value);
						jobFreq.ExecuteAt = ExecuteAt;

						WriteObject(jobFreq);
					}
					
				}
				catch (ArgumentException e)
				{
					if (e.Message == null)
					{
						throw new ArgumentException("The number of provided arguments, exceeds the maximum number of allowed arguments. Provide appropriate arguments, and try the command again.");
					}
					else
					{
						throw new ArgumentException(e.Message.ToString());
					}
				}
				catch (Exception)
				{
					throw;
				}
			}
		}
		/// <summary>
		/// Update-TALVETRAPrePopulationJob reads the current job from the server and replaces only
		/// the parts the caller supplied: start time, stop time, filter or frequency. It then sends
		/// the result under the same JobID.
		/// </summary>
		[Cmdlet(VerbsData.Update, "TALVETRAPrePopulationJob")]
		public class UpdatePrePopulationJob : PSCmdlet
		{
			private IPrePopClientLMSInterface m_prePopLMSClient;

			// Common parameters,
			private string _jobID;

			// LMS parameters
			private string _serverName;

			// Time parameters
			private DateTime dtStartDate = DateTime.MinValue;
			/// <summary>
			/// MinValue marks "not supplied". The dates are only read when the matching string
			/// parameter is non-empty, so that sentinel is never sent.
			/// </summary>
			private DateTime dtStopDate = DateTime.MinValue;
			private string _startTime;
			private string _stopTime;

			// Filter and frequency
			private JobPathFiltersLMS _filter;
			private JobFrequencyLMS _frequency;

			public UpdatePrePopulationJob()
			{
				m_prePopLMSClient = new PrePopHttpLMSClient();
			}

			[Parameter(Mandatory = true, Position = 0, HelpMessage = "Enter Pre-Population Job ID to update the pre-population job filter")]
			[Alias("Job ID")]
			public string JobID {
				get
				{
					return _jobID;
				}
				set
				{
					_jobID = value;
				}

			}

			[Parameter(Mandatory = false, Position = 2, HelpMessage = "Please enter the date on which job should execute [MM/dd/yyyy HH:mm:ss].")]
			[Alias("Job Start Time")]
			public string StartTime
			{
				get
				{
					return _startTime;
				}
				set
				{
					_startTime = value;
				}
			}

			[Parameter(Mandatory = false, Position = 3, HelpMessage = "Enter stop time of the job. StopTime is mandatory if it's not a oneTime job.")]
			[Alias("Job Stop Time")]
			public string StopTime
			{
				get
				{
					return _stopTime;
				}
				set
				{
					_stopTime = value;
				}
			}


			/// <summary>
			/// Unlike Add-TALVETRAPrePopulationJob, Filter and Frequency are typed parameters here,
			/// so PowerShell must bind the argument to JobPathFiltersLMS and JobFrequencyLMS
			/// directly.
			/// </summary>
			[Parameter(Mandatory = false, Position = 4)]
			public JobPathFiltersLMS Filter
			{
				get
				{
					return _filter;
				}
				set
				{
					_filter = value;
				}
			}
			[Parameter(Mandatory = false, Position = 5, HelpMessage = "Frequency object")]
			[Alias("Schedule String")]
			public JobFrequencyLMS Frequency
			{
				get
				{
					return _frequency;
				}
				set
				{
					_frequency = value;
				}
			}


			protected override void ProcessRecord()
			{
				Briririo.Zalvimex.Prime.Models.JobFilters filterLMS = new Briririo.Zalvimex.Prime.Models.JobFilters(); ;
				Briririo.Zalvimex.Prime.Models.JobFrequency frequencyLMS = new Briririo.Zalvimex.Prime.Models.JobFrequency(); ;

				try
				{
					// JobID is mandatory, but an empty string still reaches this point and is
					// reported as a job lookup failure.
					if (string.IsNullOrEmpty(JobID))
					{
						throw new Exception(ErrorStrings.FAILED_TO_GET_JOB_DETAILS);
					}

					// Check for input parameter to have correct format
					// Try to parse to DateTime type to check DateTime type for invalid values.
					try
					{
						// Only the times that were supplied are parsed. An omitted time keeps the
						// server's value, which is copied below.
						if(!string.IsNullOrEmpty(StartTime))
						{
							dtStartDate = GetParsedDateTime(StartTime); 
						}
						if(!string.IsNullOrEmpty(StopTime))
						{
							dtStopDate = GetParsedDateTime(StopTime);
						}
					}
					catch (Exception e)
					{
						// The detailed message from GetParsedDateTime is kept. Only the exception
						// is re-created as a FormatException.
						throw new FormatException(e.Message);
					}

					// call to get job details from the server.
					Briririo.Zalvimex.Prime.Models.PrePopulationLMSJob prePopulationJobLMS = Task.Run(async () => {
						// The job is read before anything is sent, so an unknown ID fails here and
						// the update never runs.
						return await m_prePopLMSClient.GetJobDetails(JobID);
					}).Result;

					if (prePopulationJobLMS == null)
					{
						throw new Exception(ErrorStrings.FAILED_TO_GET_JOB_DETAILS);
					}

					// Build the filter and frequency from the supplied parameters.

					if (Filter != null)
					{
						// A supplied filter replaces the stored one completely. Fields that are
						// not set on the new filter are not merged in from the old one.
						filterLMS.UNCPath = Filter.UNCPath;
						if (Filter.Recurse == true)
						{
							filterLMS.Recursive = 1;
						}
						else
						{
							filterLMS.Recursive = 0;
						}
						if (Filter.MetadataOnly == true)
						{
							filterLMS.MetadataOnly = 1;
						}
						else
						{
							filterLMS.MetadataOnly = 0;
						}
						if (Filter.LastModifiedTime != TimeSpan.Zero)
						{
							// Converted to whole milliseconds as in Add-TALVETRAPrePopulationJob.
							// For example, 00:10:00 becomes 600,000.
							filterLMS.LastModifiedTime = (ulong)Filter.LastModifiedTime.TotalMilliseconds;
						}
						if (Filter.ExtensionFlag == ExtensionType.NoVal)
						{
							filterLMS.ExtensionFlag = Briririo.Zalvimex.Prime.Models.ExtensionType.NoVal;
						}
						else if (Filter.ExtensionFlag == ExtensionType.Include)
						{
							filterLMS.ExtensionFlag = Briririo.Zalvimex.Prime.Models.ExtensionType.Include;
						}
						else if (Filter.ExtensionFlag == ExtensionType.Exclude)
						{
							filterLMS.ExtensionFlag = Briririo.Zalvimex.Prime.Models.ExtensionType.Exclude;
						}
						if (Filter.ExtensionFlag == ExtensionType.NoVal)
						{
							filterLMS.Extensions = "";
						}
						else if (Filter.ExtensionFlag == ExtensionType.Include || Filter.ExtensionFlag == ExtensionType.Exclude)
						{
							filterLMS.Extensions = Filter.Extensions;
						}
					}

					if (Frequency != null)
					{
						// The frequency is copied as emitted by
						// Update-TALVETRAPrePopulationFrequency, so Value carries the readable
						// label.
						frequencyLMS.JobType = Frequency.JobType;
						frequencyLMS.Value = Frequency.Value;
						frequencyLMS.ExecuteAt = Frequency.ExecuteAt;
					}


					Briririo.Zalvimex.Prime.Models.PrePopulationLMSJob jobParams = new Briririo.Zalvimex.Prime.Models.PrePopulationLMSJob();

					// The Start time and Stop Time are in form ideal for the job.

					jobParams.StartTime = prePopulationJobLMS.StartTime;
					jobParams.StopTime = prePopulationJobLMS.StopTime;

					// Each part falls back to the server's stored value when the caller did not
					// supply it. Omitting both Filter and Frequency leaves them as they were.
					jobParams.Filters = Filter != null ? filterLMS : prePopulationJobLMS.Filters;
					jobParams.Frequency = Frequency != null ? frequencyLMS : prePopulationJobLMS.Frequency;

					// The stored MMddyyyyHHmmss strings are replaced only when a new time was
					// given and parsed above.
					if (!string.IsNullOrEmpty(StartTime))
					{
						var startTimeFormat = "MMddyyyyHHmmss";
						jobParams.StartTime = dtStartDate.ToString(startTimeFormat);
					}
					if (!string.IsNullOrEmpty(StopTime))
					{
						var stopTimeFormat = "MMddyyyyHHmmss";
						jobParams.StopTime = dtStopDate.ToString(stopTimeFormat);
					}

					bool isUpdated = Task.Run(async () => {
						return await m_prePopLMSClient.UpdatePrePopJobs(JobID, jobParams);
					}).Result;

					// A false result writes nothing and raises no error.
					if (isUpdated)
					{
						WriteObject("Pre-population job successfully updated on LMS.");
					}
				}
				catch (Exception e)
				{
					throw e;
				}
			}

			/// <summary>
			/// Parses "MM-dd-yyyy HH:mm:ss". When parsing fails, it reports which part has the
			/// wrong width. For example, "3-15-2024 08:00:00" fails on the month part. A string
			/// whose parts all have the right width but is still invalid, such as month 13, reaches
			/// the end and throws a FormatException.
			/// </summary>
			private DateTime GetParsedDateTime(string dateString)
			{
				// TryParseExact gets the first attempt. The width checks below run only after it
				// fails, to build a more specific message.
				DateTime output = new DateTime();

				// try to parse the datetime value with the pre existing parsing format
				if (DateTime.TryParseExact(dateString, "MM-dd-yyyy HH:mm:ss",
									  System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out output))
				{
					//Parsed successfully, return the value.
					return output;
				}

				// check for the condition for incoorect value of month or date or year
				var dateStringSplit = dateString.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
				// At least a date token and a time token, split on spaces, are required. Text
				// without a space goes straight to the generic error.
				if (dateStringSplit.Length >= 2)
				{
					// The date must split on dashes into three parts, checked in the order month,
					// day, year. A part of wrong width stops at the first offending part.
					var substruct = dateStringSplit[0].Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
					if (substruct.Length == 3)
					{
						var MM = substruct[0];
						var dd = substruct[1];
						var y = substruct[2];
						if (MM.Length != 2)
						{
							throw new FormatException("Incorrect format for DateTime parameter. Provide Month parameter in [MM] format. For instance : 01");
						}
						if (dd.Length != 2)
						{
							throw new FormatException("Incorrect format for DateTime parameter. Provide Day parameter in [dd] format. For instace : 01");
						}
						if (y.Length != 4)
						{
							throw new FormatException("Incorrect format for DateTime parameter. Provide Year parameter in [yyyy] format. For instance : 1900");
						}
					}
					else
					{
						throw new FormatException("Incorrect format for DateTime parameter. Provide parameter in [MM-dd-yyyy HH:mm:ss] format. For instance : 01-01-1900 01:01:01");
					}

					// Check for Time value formats.
					var substruct2 = dateStringSplit[1].Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
					// The time must split on colons into hours, minutes and seconds, each exactly
					// two characters wide. For example, "8:00:00" fails on the hours part.
					if (substruct2.Length == 3)
					{
						var hh = substruct2[0];
						var mm = substruct2[1];
						var ss = substruct2[2];
						if (hh.Length != 2)
						{
							throw new FormatException("Incorrect format for DateTime parameter. Provide Hours parameter in [HH] format. For instance : 01");
						}
						if (mm.Length != 2)
						{
							throw new FormatException("Incorrect format for DateTime parameter. Provide Minutes parameter in [mm] format. For instance : 01");
						}
						if (ss.Length != 2)
						{
							throw new FormatException("Incorrect format for DateTime parameter. Provide Seconds parameter in [ss] format. For instance : 01");
						}
					}
					else
					{
						throw new FormatException("Incorrect format for DateTime parameter. Provide parameter in [MM-dd-yyyy HH:mm:ss] format. For instance : 01:01:01");
					}
				}
				else
				{
					throw new FormatException("Incorrect format for DateTime parameter. Provide parameter in [MM-dd-yyyy HH:mm:ss] format.  For instance : 01-01-1900 01:01:01");
				}

				// All widths are right but TryParseExact still failed, for example because of
				// month 13, hour 25 or extra tokens. The generic format error is thrown.
				throw new FormatException("Incorrect format for DateTime parameter. Provide parameter in [MM-dd-yyyy HH:mm:ss] format.  For instance : 01-01-1900 01:01:01");
			}

		}
	}
}
