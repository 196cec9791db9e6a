using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Collections;
using PelroBex.Util.Cache;
using System.Runtime.Serialization.Formatters.Binary;

namespace PelroBex.Util {
	public class CacheableHelper {
		/// <summary>
		/// Matches on Id alone, not reference or Equals; returns -1 when absent.
		/// </summary>
		public static int IndexOf(Cacheable[] array, Cacheable findMe) {
			for (int x = 0; x < array.Length; x++)
				if (array[x].Id == findMe.Id)
					return x;
			return -1;
		}

		/// <summary>
		/// The object graph must be serializable; everything reachable through it is copied.
		/// </summary>
		public static Cacheable DeepClone(Cacheable mOriginal) {
			// Clone the object using deep binary serialization and deserialization - will probably be slow
			MemoryStream cloneStream = new MemoryStream();
			BinaryFormatter formatter = new BinaryFormatter();
			formatter.Serialize(cloneStream, mOriginal);
			cloneStream.Seek(0, SeekOrigin.Begin);
			Cacheable result = (Cacheable)formatter.Deserialize(cloneStream);
			cloneStream.Close();
			return result;
		}

		/// <summary>
		/// Takes two cacheables and returns an array of differences
		/// </summary>
		/// <param name="mOld">The first cacheable</param>
		/// <param name="mNew">The second cacheable</param>
		/// <returns>An array of ItemDifferences representing the difference between the two objects</returns>
		public static ItemDifference[] CompareCacheable(Cacheable mOld, Cacheable mNew) {
			ArrayList temp = new ArrayList();
			// Equal objects give an empty array even if single properties differ in how they
			// compare.
			if (!mOld.Equals(mNew)) {
				// if they're not equal, return the differences in a listing
				System.Type type = mOld.GetType();
				// Only public properties of mOld's runtime type are read, so mNew must have those
				// properties too.
				System.Reflection.PropertyInfo[] properties = type.GetProperties();
				foreach (System.Reflection.PropertyInfo property in properties) {
					// for each property, check if it is different
					object val_0 = property.GetValue(mOld, null);
					object val_1 = property.GetValue(mNew, null);
					bool different = false;
					if (val_0 == null && val_1 != null) different = true;
					else if (val_0 != null && val_1 == null) different = true;
					else if (val_0 != null && val_1 != null) {
						// Uses each value's own Equals, so reference types without an override
						// differ unless they are the same instance.
						if (!(val_0.Equals(val_1))) different = true;
					}
					if (different) {
						// if it is, save it
						temp.Add(new ItemDifference(property.Name, val_0, val_1));
					}
				}
			}
			ItemDifference[] results = new ItemDifference[temp.Count];
			temp.CopyTo(results, 0);
			return results;
		}

		/// <summary>
		/// Converts an array of item differences into a textual representation.
		/// </summary>
		/// <param name="mDiffs">The array of differences.</param>
		/// <returns>The textual representation.</returns>
		public static string DifferencesAsText(ItemDifference[] mDiffs) {
			StringBuilder sb = new StringBuilder("");
			foreach (ItemDifference diff in mDiffs) {
				// Null values print as "null"; each difference ends in "\n", and an empty array
				// gives "".
				string oldText = diff.OldValue == null ? "null" : diff.OldValue.ToString();
				string newText = diff.NewValue == null ? "null" : diff.NewValue.ToString();
				sb.Append("Field - " + diff.Property + ", Old Value - " + oldText + ", New Value - " + newText + "\n");
			}
			return sb.ToString();
		}
	}

	public struct ItemDifference {
		public string Property;
		public object OldValue;
		public object NewValue;

		public ItemDifference(string property, object oldvalue, object newvalue) {
			Property = property;
			OldValue = oldvalue;
			NewValue = newvalue;
		}
	}
}
