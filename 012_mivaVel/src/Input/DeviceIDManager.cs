/*
 * Hands out small non-negative integer IDs from one shared instance, reusing the lowest freed
 * number, and can tie each ID to a caller's integer key. m_IDList holds every assigned ID and
 * m_IDKeyMapper maps ID to key; DeleteID clears both. Every public method locks the instance, and
 * the lock is re-entrant, so AssignID(key) can call AssignID() and FindNextID while holding it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace mivaVel.Input
{
	public sealed class DeviceIDManager
	{
		private DeviceIDManager()
		{
			m_IDKeyMapper = new Dictionary<int, int>();
			m_IDList = new List<int>();
		}

		public static DeviceIDManager Instance
		{
			get
			{
				if (m_Instance == null)
				{
					lock (m_SyncRoot)
					{
						// Checked again inside the lock so that two threads racing past the first
						// check still create only one instance.
						if (m_Instance == null)
							m_Instance = new DeviceIDManager();
					}
				}

				return m_Instance;
			}
		}

		public Int32 AssignID()
		{
			lock (this)
			{
				// Add the new ID to the list.
				Int32 newID = this.FindNextID();
				if (m_IDList.Contains(newID) == false)
				{
					m_IDList.Add(newID);
					return newID;
				}
				else
				{
					throw new InvalidOperationException("ID list already contains ID");
				}
			}
		}

		public Int32 AssignID(Int32 key)
		{
			lock (this)
			{
				Int32 ID = this.AssignID();

				// A key may map to only one ID, so a second call with the same key throws.
				if (m_IDKeyMapper.Keys.Contains(ID) == false && m_IDKeyMapper.Values.Contains(key) == false)
				{
					m_IDKeyMapper.Add(ID, key);
					return ID;
				}
				else
				{
					throw new InvalidOperationException("Mapper already contains ID");
				}
			}
		}

		public Boolean DoesIDExist(Int32 key)
		{
			lock (this)
			{
				foreach (KeyValuePair<Int32, Int32> pair in m_IDKeyMapper)
				{
					if (key == pair.Value && m_IDList.Contains(pair.Key))
						return true;
				}
			}

			return false;
		}

		public Int32 GetID(Int32 key)
		{
			lock (this)
			{
				if (m_IDKeyMapper.Values.Contains(key))
				{
					foreach (KeyValuePair<Int32, Int32> pair in m_IDKeyMapper)
					{
						if (key == pair.Value && m_IDList.Contains(pair.Key))
							return pair.Key;
					}
				}
			}

			// Unlike DoesIDExist, an unknown key throws instead of returning false.
			throw new InvalidOperationException("Can not find ID");
		}

		public Boolean DeleteID(Int32 ID)
		{
			lock (this)
			{
				if (m_IDList.Contains(ID))
				{
					if (m_IDKeyMapper.Keys.Contains(ID))
						m_IDKeyMapper.Remove(ID);

					m_IDList.Remove(ID);

					return true;
				}

				return false;
			}
		}

		private Int32 FindNextID()
		{
			// The next ID is the one that is not currently being used.
			lock (this)
			{
				// Returns the lowest unused number: with 0, 1 and 3 assigned it yields 2.
				for (Int32 ID = 0; ID < Int32.MaxValue; ID++)
				{
					if (m_IDList.Contains(ID) == false)
						return ID;
				}

				throw new InvalidOperationException("There is no free ID");
			}
		}

		private static object m_SyncRoot = new Object();
		private Dictionary<Int32,Int32> m_IDKeyMapper;
		private List<Int32> m_IDList;
		private static volatile DeviceIDManager m_Instance;
	}
}
