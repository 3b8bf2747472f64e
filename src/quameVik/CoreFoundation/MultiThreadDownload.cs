/*
 * Keeps a set of download tasks and decides when each one runs. Every task record is stored
 * through MultiThreadDownloadDB and wrapped in a MultiThreadDownloadItem whose events are routed
 * back into this class. Start puts an item in the queued list with Waiting status, Stop moves it
 * to the paused list, and Delete removes it from both. A 1.5-second timer counts the items that
 * are downloading. If that count is below m_maxParallelCount, the timer starts the first waiting
 * item on the main thread. Item events then switch the current item, drop finished items from the
 * queue, write status back to the store and pass the event on to subscribers.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Timers;
using System.ComponentModel;
using System.IO;
using MonoMac.Foundation;

namespace quameVik.CoreFoundation
{
	public sealed class MultiThreadDownload : NSObject
	{
		/// <summary>
		/// Items that are waiting or downloading. The timer picks work only from this list, and
		/// GetTaskInfo and Items search it before m_paused.
		/// </summary>
		private List<MultiThreadDownloadItem> m_queued;
		/// <summary>
		/// Stopped or failed items. An item leaves this list when DoWaitDownLoadTask queues it
		/// again or Delete removes it.
		/// </summary>
		private List<MultiThreadDownloadItem> m_paused;
		private List<MultiThreadDownloadItem> m_canceled;
		private MultiThreadDownloadDB dataManager;
		/// <summary>
		/// Number of download slots. With 1, a waiting item starts only when no queued item is in
		/// Download status or receiving its content length.
		/// </summary>
		private int m_maxParallelCount = 1;
		private Timer downTimer;
		/// <summary>
		/// Guards the list changes made by the timer tick, DoWaitDownLoadTask, DoStopDownTask,
		/// Item_Finished, Stop and Delete.
		/// </summary>
		private object lockObj;
		/// <summary>
		/// Set when the timer starts an item, switched by progress from another queued task, and
		/// cleared on finish or delete.
		/// </summary>
		private MultiThreadDownloadItem m_currentDownloadItem;
		
		/// <summary>
		/// Each event starts with an empty handler, so invoking it with no subscribers does
		/// nothing.
		/// </summary>
		public event ProgressChangedEventHandler ProgressChanged = delegate { };

		public event FinishedloadingEventHandler Finishedloading = delegate { };

		public event FailerrorEventHandler FailureError = delegate { };

		public event DownloadingTaskExistEventHandler TaskExist = delegate { };

		public event DownloadingTaskEventHandler TaskAdd = delegate { };

		public event DownloadingTaskEventHandler TaskUpdate = delegate { };

		public event DownloadingTaskEventHandler TaskDelete = delegate { };

		public event DownloadingTaskEventHandler TaskStart = delegate { };

		public MultiThreadDownload ()
		{
			this.m_queued = new List<MultiThreadDownloadItem>();
			this.m_paused = new List<MultiThreadDownloadItem>();
			this.m_canceled = new List<MultiThreadDownloadItem>();
			dataManager = MultiThreadDownloadDB.GetInstance();
			lockObj = new object();
			// System.Timers.Timer raises Elapsed on a pool thread, so item calls inside the
			// handler are sent to the main thread with BeginInvokeOnMainThread.
			downTimer = new Timer(1500);
			downTimer.Elapsed += new System.Timers.ElapsedEventHandler(delegate(object sender, ElapsedEventArgs e) 
			{
				// An idle tick leaves here without taking the lock.
				if (this.m_queued.Count == 0)
				{
					return;
				}
				lock(lockObj)
				{
					Timer timer = sender as Timer;
					try
					{
						int downloadingCount = 0;
						// The timer is stopped for the length of the tick so ticks cannot overlap.
						// The finally block restarts it even if a step throws.
						timer.Stop();
						foreach (var dowItem in this.m_queued)
						{
							// An item takes a slot while its status is Download or while it is
							// receiving content length. Counting stops once the limit is reached.
							if (dowItem.ItemInfo.Status == NSTaskState.Download || dowItem.ItemInfo.LoadingStatus == NSDownloadStatus.kReceivingContentLength)
							{
								downloadingCount ++;
								if (downloadingCount >= this.m_maxParallelCount)
								{
									break;
								}
							}
						}

						if (downloadingCount < this.m_maxParallelCount)
						{
							foreach (var dowItem in this.m_queued)
							{
								// At most one waiting item starts per tick. With two free slots
								// and three waiting items, one starts now and the next one starts
								// 1.5 s later.
								if (dowItem.ItemInfo.Status == NSTaskState.Waiting 
								    && dowItem.ItemInfo.LoadingStatus == NSDownloadStatus.kWaitting 
								    && dowItem.ItemInfo.Status != NSTaskState.Failed)
								{
									// The download begins later on the main thread, while
									// DoDownloadStart runs at once on the timer thread. So
									// TaskStart can fire before the transfer has begun.
									BeginInvokeOnMainThread(delegate 
									{
										dowItem.beginOrResumeDownloadTask(dowItem.ItemInfo);
									});
									DoDownloadStart(dowItem);
									break;
								}
							}

							// This runs apart from the waiting search. The first Failed item still
							// in the queue gets DoUnlockFileSystem and becomes the current item,
							// replacing any item started just above.
							foreach (var dowItem in this.m_queued)
							{
								if (dowItem.ItemInfo.Status == NSTaskState.Failed)
								{
									BeginInvokeOnMainThread(delegate 
									{
										dowItem.DoUnlockFileSystem(dowItem.ItemInfo);
									});
									DoDownloadStart(dowItem);
									break;
								}
							}
						}
					}
					catch
					{

					}
					finally
					{
						timer.Start();
					}
				}
			});
			downTimer.Start();
		}

		/// <summary>
		/// Wraps a stored record and subscribes this class to its failure, finish, progress and
		/// completion events. Removing each handler before adding it leaves exactly one
		/// subscription per event.
		/// </summary>
		private MultiThreadDownloadItem CreateDownloadItem(MultiThreadDownloadItemInfo itemInfo)
		{
			MultiThreadDownloadItem item = new MultiThreadDownloadItem(itemInfo);
			item.Failerror -= new FailerrorEventHandler(dowItem_Failure);
			item.Failerror += new FailerrorEventHandler(dowItem_Failure);
			item.Finishedloading -= new FinishedloadingEventHandler(Item_Finished);
			item.Finishedloading += new FinishedloadingEventHandler(Item_Finished);
			item.ProgressChanged -= new ProgressChangedEventHandler(Item_StatusChanged);
			item.ProgressChanged += new ProgressChangedEventHandler(Item_StatusChanged);
			item.DownloadCompletedEvent -= new DownloadCompletedEventHandler(dowItem_UpdateItemInfo);
			item.DownloadCompletedEvent += new DownloadCompletedEventHandler(dowItem_UpdateItemInfo);
			item.ItemInfo = itemInfo;
			return item;
		}

		/// <summary>
		/// Stop pauses the item and sets it to Stop. The status is then overwritten with Failed, so
		/// the item sits in m_paused marked Failed.
		/// </summary>
		private void dowItem_Failure(object sender, MultiThreadDownloadItemInfo item)
		{
			MultiThreadDownloadItem dow = sender as MultiThreadDownloadItem;
			Stop(dow);
			item.Status = NSTaskState.Failed;
			Console.WriteLine("progressloading delegate:"+item.Status.ToString());
			if (this.FailureError != null)
			{
				this.FailureError.Invoke(this, item);
			}
		}

		/// <summary>
		/// When progress comes from a task other than the current one, the queued item with that
		/// TaskId becomes current. A null current item stays null. Progress is forwarded only once
		/// bytes have arrived.
		/// </summary>
		private void Item_StatusChanged(MultiThreadDownloadItemInfo item)
		{
			try
			{
				if (this.CurrentDownloadItem != null && m_currentDownloadItem.ItemInfo.TaskId != item.TaskId)
				{
					foreach (var dowItem in m_queued)
					{
						if (dowItem.ItemInfo.TaskId == item.TaskId)
						{
							m_currentDownloadItem = dowItem;
							break;
						}
					}
				}
			}
			catch (Exception)
			{

			}
			if (item.ReceivingBytes > 0)
			{
				ProgressChanged.Invoke(item);
			}
		}

		/// <summary>
		/// The current item is cleared before the finished item leaves the queue. The item is
		/// removed from m_queued only, not from m_paused.
		/// </summary>
		private void Item_Finished(object sender, MultiThreadDownloadItemInfo item)
		{
			MultiThreadDownloadItem finishedItem = sender as MultiThreadDownloadItem;
			m_currentDownloadItem = null;
			lock (lockObj)
			{
				if (this.m_queued.Contains(finishedItem))
				{
					this.m_queued.Remove(finishedItem);
				}
			}
			if (this.Finishedloading != null)
			{
				this.Finishedloading.Invoke(this, item);
			}
		}

		/// <summary>
		/// Runs when an item reports completion. Delete sets IsDelete first, so a deleted task
		/// loses its stored record, and every other task has its record updated.
		/// </summary>
		private void dowItem_UpdateItemInfo(MultiThreadDownloadItemInfo itemInfo)
		{
			if (itemInfo.IsDelete)
			{
				dataManager.Delete_Task(itemInfo);
			}
			else
			{
				dataManager.Update_Task(itemInfo);
			}
		}

		/// <summary>
		/// Waiting status together with kWaitting is exactly what the timer looks for. The Contains
		/// check stops an item from being queued twice.
		/// </summary>
		private void DoWaitDownLoadTask(MultiThreadDownloadItem item)
		{
			item.ItemInfo.Status = NSTaskState.Waiting;
			item.ItemInfo.LoadingStatus = NSDownloadStatus.kWaitting;
			lock (lockObj)
			{
				if (!m_queued.Contains(item))
				{
					this.m_queued.Add(item);
				}
				if (this.m_paused.Contains(item))
				{
					this.m_paused.Remove(item);
				}
			}
		}

		private void DoConvertStopTask (MultiThreadDownloadItem item)
		{
			if (!m_canceled.Contains(item))
			{
				this.m_canceled.Add(item);
			}
		}

		/// <summary>
		/// Reverses DoWaitDownLoadTask: the item gets Stop status and moves from the queue to the
		/// paused list.
		/// </summary>
		private void DoStopDownTask (MultiThreadDownloadItem item)
		{
			item.ItemInfo.Status = NSTaskState.Stop;
			item.ItemInfo.LoadingStatus = NSDownloadStatus.kStoploading;
			lock (lockObj)
			{
				if (!this.m_paused.Contains(item))
				{
					this.m_paused.Add (item);
				}
				if (this.m_queued.Contains(item))
				{
					this.m_queued.Remove(item);
				}
			}
		}

		/// <summary>
		/// Returns a new list, with queued items first and then paused ones. Adding to or removing
		/// from the returned list does not change the manager's lists.
		/// </summary>
		public List<MultiThreadDownloadItem> Items
		{
			get
			{
				List<MultiThreadDownloadItem> items = new List<MultiThreadDownloadItem>();
				foreach (var item in this.m_queued)
				{
					items.Add(item);
				}
				foreach (var item in this.m_paused)
				{
					items.Add(item);
				}
				return items;
			}
		}

		public MultiThreadDownloadItem CurrentDownloadItem
		{
			get
			{
				return this.m_currentDownloadItem;
			}
		}

		/// <summary>
		/// Returns the live list rather than a copy, so changes made by callers affect scheduling
		/// directly. After Dispose has nulled it, an empty list is created here.
		/// </summary>
		public List<MultiThreadDownloadItem> DownloadingQueue
		{
			get
			{
				if (this.m_queued == null)
				{
					this.m_queued = new List<MultiThreadDownloadItem>();
				}
				return this.m_queued;
			}
		}

		public List<MultiThreadDownloadItem> PauseQueue
		{
			get
			{
				if (this.m_paused == null)
				{
					this.m_paused = new List<MultiThreadDownloadItem>();
				}
				return this.m_paused;
			}
		}

		public bool Update_Task(MultiThreadDownloadItemInfo itemInfo)
		{
			return dataManager.Update_Task(itemInfo);
		}

		/// <summary>
		/// Sets CreatedTime to the current time and inserts the record. If the store refuses the
		/// insert, null is returned and nothing is queued or announced.
		/// </summary>
		private MultiThreadDownloadItem AddNewTaskItemInfo(MultiThreadDownloadItemInfo itemInfo)
		{
			itemInfo.CreatedTime = DateTime.Now;
			if (dataManager.Insert_Task(itemInfo))
			{
				MultiThreadDownloadItem dowItem = CreateDownloadItem(itemInfo);
				DoWaitDownLoadTask(dowItem);
				DoAddTaskEvent(dowItem);
				return dowItem;
			}
			return null;
		}

		/// <summary>
		/// Finds a tracked item by TaskId, searching the queue first and then the paused list.
		/// Returns null when the task is in neither.
		/// </summary>
		private MultiThreadDownloadItem GetTaskInfo(MultiThreadDownloadItemInfo itemInfo)
		{
			MultiThreadDownloadItem result = null;
			foreach (var item in m_queued)
			{
				if (item.ItemInfo.TaskId == itemInfo.TaskId)
				{
					result = item;
					break;
				}
			}
			if (result == null)
			{
				foreach (var item in m_paused)
				{
					if (item.ItemInfo.TaskId == itemInfo.TaskId)
					{
						result = item;
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// TaskExist handlers may change the action by ref. With the default kContinue the task
		/// restarts unless it is Completed. kReloading re-applies the task data and restarts it.
		/// kCancel returns null and queues nothing. Any other value returns the item unchanged.
		/// </summary>
		private MultiThreadDownloadItem DoApplyNewDownloadAction(MultiThreadDownloadItem dowItem, MultiThreadDownloadItemInfo itemInfo)
		{
			DownloadingAction action = DownloadingAction.kContinue;
			if (TaskExist != null)
			{
				TaskExist(dowItem, ref action);
			}
			if (action == DownloadingAction.kContinue)
			{
				if (itemInfo.Status != NSTaskState.Completed)
				{
					Start(dowItem);
				}
			}
			else if (action == DownloadingAction.kReloading)
			{
				dowItem.updateCurrentDownloadTask(dowItem.ItemInfo);
				dowItem.updateCurrentDownloadTask(itemInfo);
				if (GetTaskInfo(itemInfo) == null)
				{
					DoAddTaskEvent(dowItem);
				}
				Start(dowItem);
			}
			else if (action == DownloadingAction.kCancel)
			{
				dowItem = null;
			}
			return dowItem;
		}

		/// <summary>
		/// The GetItems overloads default to an empty category and TaskSource.All, and all of them
		/// end in the five-argument version.
		/// </summary>
		public List<MultiThreadDownloadItem> GetItems(ResourceClass resClass, ResourceType resType, NSTaskState state)
		{
			return GetItems(resClass, resType, state, string.Empty);
		}

		public List<MultiThreadDownloadItem> GetItems(ResourceClass resClass, ResourceType resType, NSTaskState state, string category)
		{
			var states = new List<NSTaskState>();
			states.Add(state);
			return GetItems(resClass, resType, states, category);
		}

		public List<MultiThreadDownloadItem> GetItems(ResourceClass resClass, ResourceType resType, List<NSTaskState> ListState, string category)
		{
			return GetItems(resClass, resType, ListState, category, TaskSource.All);
		}

		/// <summary>
		/// Looks the task up in the store by source URL and returns a new wrapper, or null when no
		/// record exists.
		/// </summary>
		public MultiThreadDownloadItem GetItem(string sourceUrl)
		{
			var item = dataManager.Get_Task(sourceUrl);
			if (item != null)
			{
				return CreateDownloadItem(item);
			}
			return null;
		}

		public List<MultiThreadDownloadItem> GetItems(ResourceClass resClass, ResourceType resType, NSTaskState state, TaskSource source)
		{
			var states = new List<NSTaskState>();
			states.Add(state);
			return GetItems(resClass, resType, states, string.Empty, source);
		}

		/// <summary>
		/// Every stored record that matches gets a newly created wrapper, separate from the
		/// instances held in m_queued or m_paused.
		/// </summary>
		public List<MultiThreadDownloadItem> GetItems(ResourceClass resClass, ResourceType resType, List<NSTaskState> ListState, string category, TaskSource source)
		{
			var itemInfos = dataManager.GetAll_Task(resClass, resType, ListState, category, string.Empty, source);
			var items = new List<MultiThreadDownloadItem>();
			foreach (var info in itemInfos)
			{
				items.Add(CreateDownloadItem(info));
			}
			return items;
		}

		/// <summary>
		/// Counts stored tasks that are not finished, skipping the Plugins class. For example, four
		/// Waiting tasks, one of them Plugins, give 2 + ... that is, a count of 3.
		/// </summary>
		public int GetCount()
		{
			int result = 0;
			var ListState = new List<NSTaskState> ();
			ListState.Add (NSTaskState.Download);
			ListState.Add (NSTaskState.Waiting);
			ListState.Add (NSTaskState.Failed);
			ListState.Add (NSTaskState.Combining);
			ListState.Add (NSTaskState.Stop);

			var infos = dataManager.GetAll_Task (ResourceClass.All, ResourceType.All, ListState, string.Empty, string.Empty, TaskSource.All);
			foreach (var info in infos)
			{
				if (info.Class != ResourceClass.Plugins)
				{
					result ++;
				}
			}
			return result;
		}

		public MultiThreadDownloadItem NewTask(MultiThreadDownloadItemInfo itemInfo)
		{
			return NewTask (itemInfo, false);
		}

		/// <summary>
		/// When there is no stored record, the task is inserted and queued. When a record exists,
		/// the incoming fields are copied onto it. If the target file or its ".temp" partial
		/// exists and isUpdate is false, TaskExist decides what happens. Otherwise the task is
		/// restarted.
		/// </summary>
		public MultiThreadDownloadItem NewTask(MultiThreadDownloadItemInfo itemInfo, bool isUpdate)
		{
			if (itemInfo == null)
			{
				return null;
			}
			MultiThreadDownloadItem dowItem = null;
			bool isExist = false;
			// Existing tasks are matched through the store, not through the in-memory lists.
			MultiThreadDownloadItemInfo storedInfo = dataManager.Get_Task(itemInfo);
			if (storedInfo == null)
			{
				dowItem = AddNewTaskItemInfo(itemInfo);
			}
			else
			{
				dowItem = GetTaskInfo(storedInfo);
				if (dowItem == null)
				{
					// A stored task that is neither queued nor paused gets a fresh wrapper here.
					dowItem = CreateDownloadItem(storedInfo);
				}
				storedInfo.SavePath = itemInfo.SavePath;
				storedInfo.FileUrl = itemInfo.FileUrl;
				storedInfo.ReferUrl = itemInfo.ReferUrl;
				storedInfo.SourceUrl = itemInfo.SourceUrl;
				storedInfo.version = itemInfo.version;
                storedInfo.Tag = itemInfo.Tag;
                storedInfo.Iconfile = itemInfo.Iconfile;
                storedInfo.FileName = itemInfo.FileName;
                storedInfo.AppName = itemInfo.AppName;
				// A finished file or a partial ".temp" file counts as existing.
				isExist = File.Exists(storedInfo.FilePath) || File.Exists(storedInfo.TempPath);
				if (!isUpdate && isExist != false)//任务已经存在
				{
					dowItem = DoApplyNewDownloadAction(dowItem, storedInfo);
				}
				else
				{
					// Same restart sequence as the kReloading branch of DoApplyNewDownloadAction.
					dowItem.updateCurrentDownloadTask(dowItem.ItemInfo);
					dowItem.updateCurrentDownloadTask(itemInfo);
					if (GetTaskInfo(itemInfo) == null)
					{
						DoAddTaskEvent(dowItem);
					}
					Start(dowItem);
				}
			}
			return dowItem;
		}

		public void Start(MultiThreadDownloadItem item)
		{
			DoWaitDownLoadTask(item);
			if (this.TaskUpdate != null)
			{
				this.TaskUpdate.Invoke(item);
			}
		}

		/// <summary>
		/// Only a queued item is told to pause its transfer. Either way, the item ends up in
		/// m_paused with Stop status.
		/// </summary>
		public void Stop(MultiThreadDownloadItem item)
		{
			if (this.m_queued.Contains(item))
			{
				item.pauseDownloadTask(item.ItemInfo);
			}
			DoStopDownTask(item);
		}

		public void Stop()
		{
			// A copy is iterated because Stop removes items from m_queued.
			MultiThreadDownloadItem[] itemInfos = m_queued.ToArray();
			for (int i = 0; i < itemInfos.Length; i ++)
			{
				Stop(itemInfos[i]);
			}
			lock (lockObj)
			{
				m_queued.RemoveAll(delegate(MultiThreadDownloadItem obj) 
				{
					return obj.ItemInfo.Cancel;
				});
			}
		}

		public void Delete(MultiThreadDownloadItem item)
		{
			// IsDelete and Cancel are set before deleteDownloadTask runs, so a later completion
			// report from the item deletes the stored record instead of updating it.
			m_currentDownloadItem = null;
			item.ItemInfo.IsDelete = true;
			item.ItemInfo.Cancel = true;
			lock (lockObj)
			{
				if (this.m_queued.Contains(item))
				{
					this.m_queued.Remove(item);
				}
				if (this.m_paused.Contains(item))
				{
					this.m_paused.Remove(item);
				}
			}
			item.deleteDownloadTask(item.ItemInfo);
			DoTaskDeleteEvent(item);
		}

		private void DoTaskDeleteEvent(MultiThreadDownloadItem item)
		{
			if (this.TaskDelete != null)
			{
				this.TaskDelete.Invoke(item);
			}
		}

		private void DoDownloadStart(MultiThreadDownloadItem item)
		{
			// The item started last becomes the current item that CurrentDownloadItem reports.
			m_currentDownloadItem = item;
			if (TaskStart != null)
			{
				TaskStart.Invoke(item);
			}
		}

		private void DoAddTaskEvent(MultiThreadDownloadItem item)
		{
			if (this.TaskAdd != null)
			{
				this.TaskAdd.Invoke(item);
			}
		}

		public void Dispose ()
		{
			// Stop runs first because it walks m_queued, which is nulled below. The timer goes
			// first of all, so no tick reads the lists once they are gone.
			if (downTimer != null)
			{
				downTimer.Stop();
				downTimer.Dispose();
			}
			Stop();
			if (this.m_queued != null)
			{
				this.m_queued.Clear();
				this.m_queued = null;
			}
			if (this.m_paused != null)
			{
				this.m_paused.Clear();
				this.m_paused = null;
			}
			if (this.m_canceled != null)
			{
				this.m_canceled.Clear();
				this.m_canceled = null;
			}
		}

		/// <summary>
		/// Stops the scheduling of new starts and leaves the lists and the running items as they
		/// are. StartDownTimer resumes it.
		/// </summary>
		public void StopDownTimer()
		{
			if (downTimer != null)
			{
				downTimer.Stop();
			}
		}

		public void StartDownTimer()
		{
			if (downTimer != null)
			{
				downTimer.Start();
			}
		}
	}
}
