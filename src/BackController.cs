/*
 * Routes frames and audio buffers from named video and audio sources through each source's
 * automation block of plugins, then records, snapshots and logs the results. Every piece of shared
 * state is static: ManMedia holds the sources by name, and Actions holds per-name flags that the
 * UI, the scheduler and the automation steps all set and that the processing paths read. Source
 * events arrive through Register, pass through ProcessVideo or ProcessAudio, and then reach
 * ExecuteBlock, which walks the block's steps in order. A minute tick starts and stops scheduled
 * sources by toggling ScheduleLimit, and a writer tick closes all open files. Settings must be
 * assigned before Initialize, CanAdd, Save or any processing runs.
 */
namespace DorbeVan.Manager
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Linq;
	using System.Windows.Forms;
	using System.Xml.Serialization;

	using DorbeVan.Library.Lib1;
	using DorbeVan.Library.Lib1.Files;
	using DorbeVan.Manager.Core;
	using DorbeVan.Manager.Automation;
	using DorbeVan.Manager.Template;

	using AForge.Video;
	using NAudio.Wave;
	using Clone = Library.Lib1.Clone;
	using System.Diagnostics;

	internal static class BackController
	{
		const bool DEBUG = false;

		/// <summary>
		/// Sources keyed by name; the same name keys Actions, the writers' streams and the log
		/// entries.
		/// </summary>
		public static Dictionary<string, ManagerMedia> ManMedia;
		public static Dictionary<string, TemplateView> TemplateViews;
		/// <summary>
		/// Per-name boolean flags indexed by Act, such as recording, one-shot snapshots,
		/// ScheduleLimit and WriteResult.
		/// </summary>
		public static DorbeVan.Library.Lib1.Collections.MultiList<string, Act, bool> Actions;

		public static event EventHandler<ActionsEventArgs> ActionsChange;

		internal static VideoWriter VideoWriter;
		internal static AudioWriter AudioWriter;
		internal static LogWriter LogWriter;
		internal static event EventHandler<LogEventArgs> LogEvents;

		public static Setting Settings;
		public static bool FileLock;
		public static string FilePassword;

		/// <summary>
		/// Wires logging, the writer-close tick and the schedule check once, and creates empty
		/// collections so the class works before Load runs.
		/// </summary>
		static BackController()
		{
			LogEvents += WriteLog;
			TickController.Writer += (a, b) => { WriterClose(); };
			TickController.Minute += OnMinute_Elapsed;

			ManMedia = new Dictionary<string, ManagerMedia>();
			TemplateViews = new Dictionary<string, TemplateView>();
			Actions = new DorbeVan.Library.Lib1.Collections.MultiList<string, Act, bool>();

			WriterInit();
		}

		/// <summary>
		/// Reads Settings, so it throws if Settings has not been assigned yet.
		/// </summary>
		public static void Initialize()
		{
			TickController.SetWriter(Settings.RecordMaxMinute);
			PluginController.Settings = Settings.PluginSettings;
		}

		/// <summary>
		/// Nulls the collections and writers, so methods that touch them throw until Load runs
		/// again; any exception during teardown is swallowed.
		/// </summary>
		public static void Dispose()
		{
			try
			{
				StopAll();

				foreach (var item in ManMedia)
					item.Value.Dispose();

				ManMedia = null;
				TemplateViews = null;
				Actions = null;
				FileLock = false;
				FilePassword = null;
				WriterClose();
				VideoWriter = null;
				AudioWriter = null;
				LogWriter = null;
			}
			catch (Exception)
			{ }
		}

		/// <summary>
		/// Rebuilds state from saved data, stopping at the first entry that CanAdd rejects, so the
		/// edition limit also caps loaded sources. TemplateViews is always reset to empty, and the
		/// writers are replaced with new instances.
		/// </summary>
		public static void Load(Data data)
		{
			TemplateViews = new Dictionary<string, TemplateView>();

			ManMedia = new Dictionary<string, ManagerMedia>();
			if (data.ManMedia != null)
			{
				MediaItem item;
				foreach (KeyValuePair<string, ManagerMedia> kvPair in data.ManMedia)
				{
					if (!CanAdd())
						break;

					ManMedia.Add(kvPair.Key, kvPair.Value);

					item = kvPair.Value.MediaItem;
					if (item is Video)
						Register(item as Video);
					else if (item is Audio)
						Register(item as Audio);

				}
			}

			if (data.Actions != null)
				Actions = data.Actions;
			else
				Actions = new DorbeVan.Library.Lib1.Collections.MultiList<string, Act, bool>();

			FileLock = data.FileLock;
			FilePassword = data.FilePassword;

			WriterInit();
		}

		/// <summary>
		/// Copies the live plugin settings into Settings before saving, so plugin changes made
		/// since Initialize are persisted.
		/// </summary>
		public static void Save()
		{
			Settings.PluginSettings = PluginController.Settings;
			new Setting().Save(Settings);
		}

		/// <summary>
		/// Edition 3 or higher has no limit, edition 2 allows 5 sources and edition 1 or lower
		/// allows 1. For example, edition 2 with 5 sources fails the Count &lt; 5 test, so the user
		/// sees the message and false is returned.
		/// </summary>
		public static bool CanAdd()
		{
			if (Settings.SoftEdition >= 3)
				return true;

			if ((Settings.SoftEdition == 2) && (ManMedia.Count < 5))
				return true;

			if ((Settings.SoftEdition <= 1) && (ManMedia.Count < 1))
				return true;

			MessageBox.Show("You have exceeded the no. of inputs you can add," +
				"\nyou will need to upgrade to add more.");

			return false;
		}

		/// <summary>
		/// A name that already exists is ignored silently. This method does not call CanAdd, so
		/// callers that need the edition limit must check it first.
		/// </summary>
		public static void AddMediaItem(string name, MediaItem mediaItem)
		{
			if (!ManMedia.ContainsKey(name))
			{

				ManagerMedia manMedia = new ManagerMedia()
				{
					Name = name,
					MediaItem = mediaItem
				};

				ManMedia.Add(name, manMedia);

				if (mediaItem is Video)
					Register(mediaItem as Video);

				else if (mediaItem is Audio)
					Register(mediaItem as Audio);
			}
		}

		public static bool ContainsMediaItem(string name)
		{
			return ManMedia.ContainsKey(name);
		}

		/// <summary>
		/// Unhooks the handlers before disposing so no further events reach the processing paths,
		/// then drops the name's flags and closes every writer stream for it.
		/// </summary>
		public static void RemoveMediaItem(string name)
		{
			if (ManMedia.ContainsKey(name))
			{
				if (ManMedia[name].MediaItem is Video)
					UnRegister(ManMedia[name].MediaItem as Video);

				else if (ManMedia[name].MediaItem is Audio)
					UnRegister(ManMedia[name].MediaItem as Audio);

				ManMedia[name].Dispose();
				ManMedia.Remove(name);
			}

			if (ManMedia.ContainsKey(name))
				ManMedia.Remove(name);

			if (Actions.ContainsKey(name))
				Actions.Remove(name);

			WriterClose(name);
		}

		/// <summary>
		/// Each Register needs a matching UnRegister before the item is discarded; otherwise its
		/// events keep calling these static handlers.
		/// </summary>
		public static void Register(Video video)
		{
			video.VideoSourceError += OnVideoSourceError;
			video.PlayingFinished += OnPlayingFinished;
			video.NewFrame += OnNewFrame;
		}
		public static void UnRegister(Video video)
		{
			video.VideoSourceError -= OnVideoSourceError;
			video.PlayingFinished -= OnPlayingFinished;
			video.NewFrame -= OnNewFrame;
		}

		public static void Register(Audio audio)
		{
			audio.PlaybackStopped += OnPlaybackStopped;
			audio.NewWave += OnNewWave;
		}
		public static void UnRegister(Audio audio)
		{
			audio.PlaybackStopped -= OnPlaybackStopped;
			audio.NewWave -= OnNewWave;
		}

		/// <summary>
		/// Playback stopping closes every writer stream for the source, so a later restart begins
		/// new files.
		/// </summary>
		public static void OnPlaybackStopped(object sender, EventArgs eventArgs)
		{
			Audio source = sender as Audio;

			if (LogEvents != null)
				LogEvents(sender, new LogEventArgs(source.Name, "Log", "Play Stopped:"));
			WriterClose(source.Name);
		}

		public static void OnNewWave(object sender, NewWaveEventArgs e)
		{
			Audio source = sender as Audio;
			DorbeVan.Plugin.Manager.Wave output = new DorbeVan.Plugin.Manager.Wave(e.Buffer, e.Offset, e.BytesRecorded);

			ProcessAudio(source.Name, output, source.WaveFormat);
		}
		/// <summary>
		/// Works on clones, so the plugins and the Source recording never share a buffer. The block
		/// is skipped while ScheduleLimit is set, and recording needs SoftEdition above 0. Any
		/// exception drops the buffer silently.
		/// </summary>
		private static void ProcessAudio(string name, DorbeVan.Plugin.Manager.Wave e, WaveFormat format)
		{
			try
			{
				DorbeVan.Plugin.Manager.Wave input = e.Clone();
				DorbeVan.Plugin.Manager.Wave output = e.Clone();

				// A name missing from ManMedia skips the block but can still be recorded, with
				// output equal to input.
				if (ManMedia.ContainsKey(name))
				{
					if (!Actions.Get(name, Act.ScheduleLimit, false))
						output = (DorbeVan.Plugin.Manager.Wave)ExecuteBlock(name, input, output);
				}

				if (Settings.SoftEdition > 0)
				{
					if (Actions.Get(name, Act.RecordSource, false))
						AudioWriter.Write(name, "Source", input, format);
					if (Actions.Get(name, Act.RecordOutput, false))
						AudioWriter.Write(name, "Output", output, format);
				}
			}
			catch (Exception)
			{ }
		}

		public static void OnVideoSourceError(object sender, VideoSourceErrorEventArgs eventArgs)
		{
			Video source = sender as Video;


			if (LogEvents != null)
				LogEvents(sender, new LogEventArgs(source.Name, "Log", "VideoSourceError: " + eventArgs));
			WriterClose(source.Name);
		}

		public static void OnPlayingFinished(object sender, ReasonToFinishPlaying eventArgs)
		{
			Video source = sender as Video;

			if (LogEvents != null)
				LogEvents(sender, new LogEventArgs(source.Name, "Log", "Play Stopped:" + eventArgs));
			WriterClose(source.Name);
		}

		public static void OnNewFrame(object sender, NewFrameEventArgs eventArgs)
		{
			Video source = sender as Video;
			ProcessVideo(source.Name, eventArgs.Frame);
		}

		/// <summary>
		/// Mirrors ProcessAudio for frames. copy keeps the first output clone, because ExecuteBlock
		/// may return a different bitmap and the clone would otherwise never be disposed.
		/// </summary>
		private static void ProcessVideo(string name, Bitmap bitmap)
		{
			try
			{
				Bitmap source = Clone.DeepCopy(bitmap);
				Bitmap output = Clone.DeepCopy(bitmap);
				Bitmap copy = output;

				if (ManMedia.ContainsKey(name))
				{
					if (!Actions.Get(name, Act.ScheduleLimit, false))
						output = (Bitmap)ExecuteBlock(name, source, output);
				}

				// Soft Edition
				if (Settings.SoftEdition > 0)
				{
					// Snapshot flags are one-shot: they are cleared before writing, so exactly one
					// frame is saved per SnapSource or SnapOutput call.
					if (Actions.Get(name, Act.SaveImageSource, false))
					{
						Actions.Set(name, Act.SaveImageSource, false);
						ImageWriter.Write(name, "Image", source);
					}

					if (Actions.Get(name, Act.SaveImageOutput, false))
					{
						Actions.Set(name, Act.SaveImageOutput, false);
						ImageWriter.Write(name, "Image", output);
					}

					if (Actions.Get(name, Act.RecordSource, false))
						VideoWriter.Write(name, "Source", source);

					if (Actions.Get(name, Act.RecordOutput, false))
						VideoWriter.Write(name, "Output", output);
				}

				// If the name is missing or its item is not a Video, this line throws and the
				// catch drops the frame, so the previous OutputFrame stays in place.
				Bitmap last = (ManMedia[name].MediaItem as Video).OutputFrame;
				((ManMedia[name].MediaItem as Video).OutputFrame) = output;

				// The copies this frame made and the output frame it replaces are released; only
				// the new output frame is kept.
				foreach (Bitmap done in new[] { source, copy, last })
					if (done != null && done != output)
						done.Dispose();
			}
			catch (Exception)
			{ }
		}

		/// <summary>
		/// Runs the steps in list order. Each media step receives the current output and the last
		/// result, so plugins chain. A plugin exception is logged and the walk continues with
		/// output unchanged, and an outer exception returns whatever output has been reached so
		/// far.
		/// </summary>
		private static object ExecuteBlock(string name, object input, object output)
		{
			bool DEBUG = false;
			try
			{
				ManagerMedia item = ManMedia[name];
				if ((item.AutoBlock != null) && (item.AutoBlock.Block != null))
				{
					List<AutoLogic> list = item.AutoBlock.Block.ToList();
					// skip makes the next step be passed over; the skipped step resets it, so
					// exactly one step is skipped.
					bool skip = false;
					// Carries the latest plugin result forward to later steps and to secondary
					// commands.
					string result = "";
					foreach (AutoLogic logic in list)
					{
						if (!skip)
						{
							DorbeVan.Plugin.Manager.PluginMsg msg = new DorbeVan.Plugin.Manager.PluginMsg(name, result, logic.Parameter, input, output);
							msg.Edition = Settings.SoftEdition;

							if (logic is AutoMediaLogic)
							{
								AutoMediaLogic mediaLogic = logic as AutoMediaLogic;

								string plugin = "";
								try
								{
									DorbeVan.Plugin.Manager.IPManager manager = null;

									// The plugin table is chosen by the runtime type of output. A
									// step whose name is missing from that table does nothing,
									// leaves manager null and ignores its condition.
									if ((output is System.Drawing.Bitmap) && (PluginController.PMVideo.ContainsKey(logic.Name)))
									{
										var process = PluginController.PMVideo[logic.Name];
										plugin = process.Name;
										output = process.Process(msg);
										manager = process;

									}
									else if ((output is DorbeVan.Plugin.Manager.Wave) && (PluginController.PMAudio.ContainsKey(logic.Name)))
									{
										var process = PluginController.PMAudio[logic.Name];
										plugin = process.Name;
										output = process.Process(msg);
										manager = process;
									}

									if (manager != null)
									{
										if (manager.HasLog)
										{
											string log = manager.PopLog();
											if (LogEvents != null)
												LogEvents(name, new LogEventArgs(name, plugin, log));
										}

										// @break marks that the step's condition matched, not a
										// loop exit. It matches when Success is set and the plugin
										// produced a result, or when Success is clear and it
										// produced none.
										bool @break = false;
										if (mediaLogic.Success && manager.HasResult)
										{
											@break = true;
											// Flags are set before WriteResult is checked, so a
											// step whose action is WriteResult writes this very
											// result. For example, SetAction sets WriteResult, the
											// check below reads true, clears the flag and writes
											// one CSV line.
											SetAction(name, mediaLogic.AAction);

											result = manager.PopResult();

											if (Actions.Get(name, Act.WriteResult, false))
											{
												Actions.Set(name, Act.WriteResult, false);
												if (Settings.SoftEdition > 0)
													LogWriter.Write(name, plugin, Settings.Time() + "," + Csv.Escape(result));
											}
										}
										else if (!mediaLogic.Success && !manager.HasResult)
										{
											@break = true;
											SetAction(name, mediaLogic.AAction);
										}

										// DoNextConditional skips the next step only when the
										// condition did not match. SkipNext skips it always, and
										// Break ends the walk even if the condition matched.
										if (!@break && mediaLogic.Cond == AutoCond.DoNextConditional)
										{
											skip = true;
										}
										else if (mediaLogic.Cond == AutoCond.SkipNext)
										{
											skip = true;
										}
										else if (mediaLogic.Cond == AutoCond.Break)
										{
											break;
										}
									}
								}
								catch (Exception e)
								{
									if (LogEvents != null)
										LogEvents(name, new LogEventArgs(name, plugin, e.Message));
								}
							}
							else if (logic is AutoSecLogic)
							{
								AutoSecLogic secLogic = logic as AutoSecLogic;
								// Sends the last result to the media item named by the step, which
								// need not be the current source; the returned string is
								// discarded.
								SecondaryMsg secmsg = new SecondaryMsg(result, secLogic.Parameter);

								ExecuteSecCommand(secLogic.Name, secLogic.Command, secmsg);

								if (secLogic.Cond == AutoCond.SkipNext)
								{
									skip = true;
								}
								else if (secLogic.Cond == AutoCond.Break)
								{
									break;
								}
							}
							else if (logic is AutoServiceLogic)
							{
								AutoServiceLogic serviceLogic = logic as AutoServiceLogic;

								// The service plugin is looked up by the step's name and given the
								// same message as a media step; its return value is discarded.
								ExecuteServiceCommand(name, serviceLogic.Name, serviceLogic.Command, msg);

								if (serviceLogic.Cond == AutoCond.SkipNext)
								{
									skip = true;
								}
								else if (serviceLogic.Cond == AutoCond.Break)
								{
									break;
								}
							}
						}
						else
						{
							Trace.WriteIf(DEBUG, "-skip\n");
							skip = false;
						}
					}
				}
			}
			catch (Exception)
			{
			}
			return output;
		}

		/// <summary>
		/// Returns an empty string for an unknown plugin or an exception, so a failing service
		/// cannot stop the block.
		/// </summary>
		private static string ExecuteServiceCommand(string name, string plugin, string command, DorbeVan.Plugin.Manager.PluginMsg msg)
		{
			try
			{
				if (PluginController.PMService.ContainsKey(plugin))
					return PluginController.PMService[plugin].Process(msg, command);
				else return "";
			}
			catch (Exception)
			{ return ""; }
		}

		/// <summary>
		/// Returns an empty string when the item is missing, is not ISecondary, or throws.
		/// </summary>
		private static string ExecuteSecCommand(string name, string command, SecondaryMsg msg)
		{
			try
			{
				if (ContainsMediaItem(name))
					if (ManMedia[name].MediaItem != null)
						if (ManMedia[name].MediaItem is ISecondary)
						{
							ISecondary secondary = ManMedia[name].MediaItem as ISecondary;
							return secondary.Process(msg, command);
						}

				return "";
			}
			catch (Exception)
			{ return ""; }
		}

		/// <summary>
		/// Video and audio record actions set the same RecordOutput and RecordSource flags, because
		/// a name holds only one kind of source.
		/// </summary>
		private static void SetAction(string name, AutoAction autoAction)
		{
			if (autoAction == AutoAction.WriteResult)
				Actions.Set(name, Act.WriteResult, true);

			if (autoAction == AutoAction.WriteLog)
				Actions.Set(name, Act.WriteLog, true);

			if (autoAction == AutoAction.SaveImageOutput)
				Actions.Set(name, Act.SaveImageOutput, true);

			if (autoAction == AutoAction.SaveImageSource)
				Actions.Set(name, Act.SaveImageSource, true);

			if (autoAction == AutoAction.StartRecordVideoOutput)
				Actions.Set(name, Act.RecordOutput, true);
			if (autoAction == AutoAction.StopRecordVideoOutput)
				Actions.Set(name, Act.RecordOutput, false);

			if (autoAction == AutoAction.StartRecordVideoSource)
				Actions.Set(name, Act.RecordSource, true);
			if (autoAction == AutoAction.StopRecordVideoSource)
				Actions.Set(name, Act.RecordSource, false);


			if (autoAction == AutoAction.StartRecordAudioOutput)
				Actions.Set(name, Act.RecordOutput, true);
			if (autoAction == AutoAction.StopRecordAudioOutput)
				Actions.Set(name, Act.RecordOutput, false);

			if (autoAction == AutoAction.StartRecordAudioSource)
				Actions.Set(name, Act.RecordSource, true);
			if (autoAction == AutoAction.StopRecordAudioSource)
				Actions.Set(name, Act.RecordSource, false);
		}

		/// <summary>
		/// Unknown names are ignored.
		/// </summary>
		public static void Start(string name)
		{
			if (ManMedia.ContainsKey(name))
			{
				if (ManMedia[name].MediaItem is Video)
					(ManMedia[name].MediaItem as Video).Start();

				else if (ManMedia[name].MediaItem is Audio)
					(ManMedia[name].MediaItem as Audio).Start();
			}
		}
		public static void Stop(string name)
		{
			if (ManMedia.ContainsKey(name))
			{
				if (ManMedia[name].MediaItem is Video)
					(ManMedia[name].MediaItem as Video).Stop();

				else if (ManMedia[name].MediaItem is Audio)
					(ManMedia[name].MediaItem as Audio).Stop();
			}
		}

		public static void StartAll()
		{
			// Iterates over a snapshot of the keys, so changes to ManMedia made during a Start
			// call cannot break the loop.
			List<string> keys = ManMedia.Keys.ToList<string>();
			foreach (string key in keys)
			{
				if (ManMedia[key].MediaItem is Video)
					(ManMedia[key].MediaItem as Video).Start();

				else if (ManMedia[key].MediaItem is Audio)
					(ManMedia[key].MediaItem as Audio).Start();
			}
		}
		public static void StopAll()
		{
			List<string> keys = ManMedia.Keys.ToList<string>();
			foreach (string key in keys)
			{
				if (ManMedia[key].MediaItem is Video)
					(ManMedia[key].MediaItem as Video).Stop();

				else if (ManMedia[key].MediaItem is Audio)
					(ManMedia[key].MediaItem as Audio).Stop();
			}
		}

		/// <summary>
		/// Acts only on transitions. Inside the schedule, the source starts while ScheduleLimit
		/// reads true, and the flag is then cleared, so later in-schedule ticks do nothing. Outside
		/// the schedule, the source stops once and the flag is set again, which also makes the
		/// processing paths skip the block.
		/// </summary>
		public static void OnMinute_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			var DEBUG = false;
			if ((ManMedia != null) && (ManMedia.Count > 0))
			{
				foreach (KeyValuePair<string, ManagerMedia> kp in ManMedia)
				{
					if (kp.Value.Schedule != null)
					{
						if (kp.Value.Schedule.OnSchedule())
						{
							if (DEBUG)
								Trace.WriteLine("OnSchedule", "OnMinute_Elapsed");
							if (Actions.Get(kp.Key, Act.ScheduleLimit, true))
							{
								if (DEBUG)
									Trace.WriteLine("SwitchLimit Off Once", "OnMinute_Elapsed");
								if (ContainsMediaItem(kp.Key))
								{
									if (LogEvents != null)
										LogEvents(kp.Key, new LogEventArgs(kp.Key, "Log", "Schedule Started"));
									Start(kp.Key);
								}
								Actions.Set(kp.Key, Act.ScheduleLimit, false);
							}
						}
						else
						{
							if (DEBUG)
								Trace.WriteLine("NotOnSchedule", "OnMinute_Elapsed");
							if (!Actions.Get(kp.Key, Act.ScheduleLimit, true))
							{
								if (DEBUG)
									Trace.WriteLine("SwitchLimit ON Once", "OnMinute_Elapsed");
								if (LogEvents != null)
									LogEvents(kp.Key, new LogEventArgs(kp.Key, "Log", "Schedule Stopped"));
								Stop(kp.Key);
								// Clears every flag for the name, including recording and pending
								// snapshots, before setting ScheduleLimit again.
								Actions.Remove(kp.Key);
								Actions.Set(kp.Key, Act.ScheduleLimit, true);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Stopping closes only the Source stream for the source's media type first; starting just
		/// sets the flag, and the file is written from the next buffer. Listeners are notified in
		/// either case.
		/// </summary>
		internal static void RecordSource(string name, bool record)
		{
			if (!record && ManMedia.ContainsKey(name))
			{
				if (ManMedia[name].MediaItem is Video)
					VideoWriter.Close(name, "Source");
				else if (ManMedia[name].MediaItem is Audio)
					AudioWriter.Close(name, "Source");
			}

			Actions.Set(name, Act.RecordSource, record);

			var args = new ActionsEventArgs(name, Act.RecordSource, record);
			if (ActionsChange != null)
				ActionsChange(name, args);
		}

		internal static void RecordOutput(string name, bool record)
		{
			if (!record && ManMedia.ContainsKey(name))
			{
				if (ManMedia[name].MediaItem is Video)
					VideoWriter.Close(name, "Output");
				else if (ManMedia[name].MediaItem is Audio)
					AudioWriter.Close(name, "Output");
			}

			Actions.Set(name, Act.RecordOutput, record);

			var args = new ActionsEventArgs(name, Act.RecordOutput, record);
			if (ActionsChange != null)
				ActionsChange(name, args);
		}
		/// <summary>
		/// Consumed by the next video frame; audio processing never reads this flag.
		/// </summary>
		internal static void SnapSource(string name)
		{
			Actions.Set(name, Act.SaveImageSource, true);
		}
		internal static void SnapOutput(string name)
		{
			Actions.Set(name, Act.SaveImageOutput, true);
		}

		/// <summary>
		/// Writes nothing unless RecordLog is on. Only the log text is CSV-escaped, so the name and
		/// type are written as they are.
		/// </summary>
		public static void WriteLog(object sender, LogEventArgs e)
		{
			if (Settings.RecordLog && LogWriter != null)
			{
				string log = e.DateTime + "," + e.Name + "," + e.Type + "," + Csv.Escape(e.Log);
				LogWriter.Write(e.Name, "Log", log);
			}
		}

		/// <summary>
		/// Replaces the writer references without closing the old instances.
		/// </summary>
		public static void WriterInit()
		{
			VideoWriter = new VideoWriter();
			AudioWriter = new AudioWriter();
			LogWriter = new LogWriter();
		}
		/// <summary>
		/// Closes one stream, identified by name and the given label, in every writer.
		/// </summary>
		public static void WriterClose(string name, string plugin)
		{
			VideoWriter.Close(name, plugin);
			AudioWriter.Close(name, plugin);
			LogWriter.Close(name, plugin);
		}

		public static void WriterClose(string name)
		{
			VideoWriter.Close(name);
			AudioWriter.Close(name);
			LogWriter.Close(name);
		}

		public static void WriterClose()
		{
			VideoWriter.Close();
			AudioWriter.Close();
			LogWriter.Close();
		}
	}
}
