// Stand-in for Unity's bridge to Java (AndroidJavaClass, AndroidJavaObject) and for the Android side it
// reaches (namespace AndroidSide): the UnityPlayer's current activity, whose "phone" system service is
// the TelephonyManager with the device id, and which keeps the contacts it saves and the numbers it
// calls. Calls dispatch by class and method name to these C# classes.
using System;
using System.Collections.Generic;
using AndroidSide;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		static readonly Dictionary<string, Type> classes = new Dictionary<string, Type>
		{
			{ "android.telephony.TelephonyManager", typeof(TelephonyManager) },
			{ "com.unity3d.player.UnityPlayer", typeof(UnityPlayer) },
		};

		readonly Type type;
		readonly object instance;

		public AndroidJavaObject(string className) : this(Activator.CreateInstance(ClassFor(className))) { }

		AndroidJavaObject(object instance)
		{
			this.instance = instance;
			type = instance?.GetType();
		}

		protected AndroidJavaObject(Type type) { this.type = type; }

		protected static Type ClassFor(string className) => classes[className];

		public T Call<T>(string methodName, params object[] args) => Wrap<T>(type.GetMethod(methodName).Invoke(instance, args));

		public T GetStatic<T>(string fieldName) => Wrap<T>(type.GetField(fieldName).GetValue(null));

		static T Wrap<T>(object value) => typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(value) : (T)value;
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(ClassFor(className)) { }
	}
}

namespace AndroidSide
{
	// Made by the system only: apps get it from getSystemService("phone").
	public class TelephonyManager
	{
		public static string DeviceId;
		internal TelephonyManager() { }
		public string getDeviceId() => DeviceId;
	}

	public class UnityPlayer
	{
		public static Activity currentActivity = new Activity();
	}

	public class Contact
	{
		public string name;
		public string[] phones, emails, addresses;
		public byte[] photo;
	}

	public class Activity
	{
		public readonly List<Contact> contacts = new List<Contact>();
		public readonly List<string> calls = new List<string>();

		// Lists come joined with '#'. False, keeping nothing, when a contact of that name is kept already.
		public bool addContact(string name, string phones, string emails, string addresses, byte[] photo)
		{
			if (contacts.Exists(c => c.name == name)) return false;
			contacts.Add(new Contact { name = name, phones = phones.Split('#'), emails = emails.Split('#'), addresses = addresses.Split('#'), photo = photo });
			return true;
		}

		public object getSystemService(string name) => name == "phone" ? new TelephonyManager() : null;

		public bool call(string number)
		{
			calls.Add(number);
			return true;
		}
	}
}
