using UnityEngine;

namespace GardeVik.Rendering
{
	/// <summary>
	/// The one T in the scene; when there is none, a new GameObject is made with T added.
	/// </summary>
	public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		private static T instance;

		public static T Instance
		{
			get
			{
				// An instance placed in the scene wins, so its settings are the ones used.
				if (instance == null)
				{
					instance = FindObjectOfType<T>();
				}

				if (instance == null)
				{
					instance = new GameObject(typeof(T).Name).AddComponent<T>();
				}

				return instance;
			}
		}
	}
}
