/*
 * Lazily creates one shared T per closed generic type, using a double-checked lock on typeof(T).
 */
namespace CDMLib.PCL {
	public class Singleton<T>
		where T : new() {

		private static T _instance;

		public static T GetInstance() {
			if (_instance == null) {
				lock (typeof(T)) {
					if (_instance == null) {
						_instance = new T();
					}
				}
			}
			return _instance;
		}
	}
}
