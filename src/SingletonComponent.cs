using UnityEngine;

namespace IXROVAN {
	//Base of the components that the game holds one of, reached through Instance
	public class SingletonComponent<T> : MonoBehaviour where T : SingletonComponent<T> {
		private static T _instance;

		/// <summary>
		/// The component that woke last; when none has, one is made on a new GameObject.
		/// </summary>
		public static T Instance {
			get {
				if (_instance == null) new GameObject(typeof(T).Name).AddComponent<T>();
				return _instance;
			}
		}

		protected virtual void Awake() {
			_instance = (T)this;
		}
	}
}
