// Stand-in for FullSerializer's fsSerializer: reflection-based (de)serialisation to JSON (System.Text.Json nodes).
// Objects are written member by member: public fields, public read/write properties and members marked
// [SerializeField] or [fsProperty] ([NonSerialized] fields are skipped). An object whose runtime type differs
// from the declared type gets a leading "$type" with its full type name, which picks the type when read back.
// Strings, numbers, bools, enums (by name), dictionaries and lists are written as plain JSON; a value
// declared as object reads back as string, long, double, bool, Dictionary<string,object> or List<object>.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

namespace FullSerializer
{
	public class fsSerializer
	{
		public const string TypeKey = "$type";

		const BindingFlags MemberFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		public fsResult TrySerialize(Type storageType, object instance, out fsData data)
		{
			try
			{
				data = new fsData(Write(storageType, instance));
				return fsResult.Success;
			}
			catch (Exception e)
			{
				data = null;
				return fsResult.Fail(e.Message);
			}
		}

		public fsResult TryDeserialize(fsData data, Type storageType, ref object result)
		{
			try
			{
				result = Read(data != null ? data.Node : null, storageType, result);
				return fsResult.Success;
			}
			catch (Exception e)
			{
				return fsResult.Fail(e.Message);
			}
		}

		/// <summary>
		/// Unlike FullSerializer, which marks shared and cyclic references with "$id" and "$ref",
		/// this stub writes every reached object out in full, so an object graph with a cycle
		/// recurses here without end.
		/// </summary>
		JsonNode Write(Type storageType, object instance)
		{
			if (instance == null)
			{
				return null;
			}
			Type lType = instance.GetType();
			if (instance is string || instance is char)
			{
				return JsonValue.Create(instance.ToString());
			}
			if (instance is bool)
			{
				return JsonValue.Create((bool)instance);
			}
			if (lType.IsEnum)
			{
				return JsonValue.Create(instance.ToString());
			}
			if (instance is float)
			{
				return JsonValue.Create((float)instance);
			}
			if (instance is double)
			{
				return JsonValue.Create((double)instance);
			}
			if (instance is decimal)
			{
				return JsonValue.Create((decimal)instance);
			}
			if (instance is ulong)
			{
				return JsonValue.Create((ulong)instance);
			}
			if (lType.IsPrimitive)
			{
				return JsonValue.Create(Convert.ToInt64(instance, CultureInfo.InvariantCulture));
			}
			if (instance is DateTime)
			{
				return JsonValue.Create(((DateTime)instance).ToString("o", CultureInfo.InvariantCulture));
			}
			if (instance is IDictionary)
			{
				Type lValueType = ElementTypes(lType, typeof(IDictionary<,>), 1);
				JsonObject lObject = new JsonObject();
				foreach (DictionaryEntry lEntry in (IDictionary)instance)
				{
					lObject[Convert.ToString(lEntry.Key, CultureInfo.InvariantCulture)] = Write(lValueType, lEntry.Value);
				}
				return lObject;
			}
			if (instance is IEnumerable)
			{
				Type lElementType = lType.IsArray ? lType.GetElementType() : ElementTypes(lType, typeof(IEnumerable<>), 0);
				JsonArray lArray = new JsonArray();
				foreach (object lItem in (IEnumerable)instance)
				{
					lArray.Add(Write(lElementType, lItem));
				}
				return lArray;
			}

			JsonObject lResult = new JsonObject();
			if (lType != storageType && lType != Nullable.GetUnderlyingType(storageType))
			{
				lResult[TypeKey] = lType.FullName;
			}
			foreach (MemberInfo lMember in GetMembers(lType))
			{
				lResult[MemberName(lMember)] = Write(MemberType(lMember), GetValue(lMember, instance));
			}
			return lResult;
		}

		object Read(JsonNode node, Type storageType, object existing)
		{
			Type lType = Nullable.GetUnderlyingType(storageType) ?? storageType;
			if (node == null)
			{
				return lType.IsValueType && lType == storageType ? Activator.CreateInstance(lType) : null;
			}

			JsonObject lObject = node as JsonObject;
			JsonNode lTypeNode;
			if (lObject != null && lObject.TryGetPropertyValue(TypeKey, out lTypeNode) && lTypeNode != null)
			{
				string lTypeName = lTypeNode.GetValue<string>();
				Type lInstanceType = FindType(lTypeName);
				if (lInstanceType == null)
				{
					throw new Exception("Unable to find type " + lTypeName);
				}
				if (!lType.IsAssignableFrom(lInstanceType))
				{
					throw new Exception(lTypeName + " is not a " + lType);
				}
				lType = lInstanceType;
			}

			if (lType == typeof(object))
			{
				return ToPlain(node);
			}
			if (lType == typeof(string))
			{
				return node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
			}
			if (lType.IsEnum)
			{
				object lPlain = ToPlain(node);
				return lPlain is string ? Enum.Parse(lType, (string)lPlain) : Enum.ToObject(lType, Convert.ToInt64(lPlain, CultureInfo.InvariantCulture));
			}
			if (lType == typeof(DateTime))
			{
				return DateTime.Parse(node.GetValue<string>(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			}
			if (lType.IsPrimitive || lType == typeof(decimal))
			{
				return Convert.ChangeType(ToPlain(node), lType, CultureInfo.InvariantCulture);
			}

			Type lDictionaryType = GenericInterface(lType, typeof(IDictionary<,>));
			if (lDictionaryType != null && lObject != null)
			{
				Type[] lArgs = lDictionaryType.GetGenericArguments();
				IDictionary lDictionary = (IDictionary)Create(lType.IsInterface ? typeof(Dictionary<,>).MakeGenericType(lArgs) : lType);
				foreach (KeyValuePair<string, JsonNode> lPair in lObject)
				{
					object lKey = lArgs[0].IsEnum ? Enum.Parse(lArgs[0], lPair.Key) : Convert.ChangeType(lPair.Key, lArgs[0], CultureInfo.InvariantCulture);
					lDictionary[lKey] = Read(lPair.Value, lArgs[1], null);
				}
				return lDictionary;
			}

			JsonArray lArray = node as JsonArray;
			if (lArray != null)
			{
				Type lElementType = lType.IsArray ? lType.GetElementType() : ElementTypes(lType, typeof(IEnumerable<>), 0);
				IList lList = (IList)Create(typeof(List<>).MakeGenericType(lElementType));
				foreach (JsonNode lItem in lArray)
				{
					lList.Add(Read(lItem, lElementType, null));
				}
				if (lType.IsArray)
				{
					Array lResult = Array.CreateInstance(lElementType, lList.Count);
					lList.CopyTo(lResult, 0);
					return lResult;
				}
				if (lType.IsInterface || lType == lList.GetType())
				{
					return lList;
				}
				IList lTyped = (IList)Create(lType);
				foreach (object lItem in lList)
				{
					lTyped.Add(lItem);
				}
				return lTyped;
			}

			if (lObject == null)
			{
				throw new Exception("Expected a JSON object for " + lType + " but found " + node.ToJsonString());
			}
			object lInstance = lType.IsInstanceOfType(existing) ? existing : Create(lType);
			foreach (MemberInfo lMember in GetMembers(lType))
			{
				JsonNode lValue;
				if (lObject.TryGetPropertyValue(MemberName(lMember), out lValue))
				{
					SetValue(lMember, lInstance, Read(lValue, MemberType(lMember), GetValue(lMember, lInstance)));
				}
			}
			return lInstance;
		}

		/// <summary>
		/// A JSON value as MiniJSON gives it: Dictionary&lt;string,object&gt;, List&lt;object&gt;, string, long, double, bool or null.
		/// </summary>
		static object ToPlain(JsonNode node)
		{
			return node == null ? null : MiniJSON.Json.Deserialize(node.ToJsonString());
		}

		static object Create(Type type)
		{
			if (type.IsAbstract || type.IsInterface)
			{
				throw new Exception("Cannot create an instance of " + type);
			}
			if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				return Activator.CreateInstance(type, true);
			}
			return RuntimeHelpers.GetUninitializedObject(type);
		}

		static Type FindType(string name)
		{
			Type lType = Type.GetType(name);
			if (lType != null)
			{
				return lType;
			}
			foreach (Assembly lAssembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				lType = lAssembly.GetType(name);
				if (lType != null)
				{
					return lType;
				}
			}
			return null;
		}

		static Type GenericInterface(Type type, Type definition)
		{
			if (type.IsGenericType && type.GetGenericTypeDefinition() == definition)
			{
				return type;
			}
			foreach (Type lInterface in type.GetInterfaces())
			{
				if (lInterface.IsGenericType && lInterface.GetGenericTypeDefinition() == definition)
				{
					return lInterface;
				}
			}
			return null;
		}

		static Type ElementTypes(Type type, Type definition, int index)
		{
			Type lInterface = GenericInterface(type, definition);
			return lInterface != null ? lInterface.GetGenericArguments()[index] : typeof(object);
		}

		/// <summary>
		/// The serialised fields and properties of the type, base class members first.
		/// </summary>
		static List<MemberInfo> GetMembers(Type type)
		{
			List<Type> lChain = new List<Type>();
			for (Type lType = type; lType != null && lType != typeof(object); lType = lType.BaseType)
			{
				lChain.Insert(0, lType);
			}
			List<MemberInfo> lMembers = new List<MemberInfo>();
			foreach (Type lType in lChain)
			{
				foreach (FieldInfo lField in lType.GetFields(MemberFlags))
				{
					bool lMarked = lField.IsDefined(typeof(SerializeField), true) || lField.IsDefined(typeof(fsPropertyAttribute), true);
					if (lField.IsDefined(typeof(CompilerGeneratedAttribute), false) || lField.IsDefined(typeof(NonSerializedAttribute), false) || lField.IsInitOnly && !lMarked)
					{
						continue;
					}
					if (lField.IsPublic || lMarked)
					{
						lMembers.Add(lField);
					}
				}
				foreach (PropertyInfo lProperty in lType.GetProperties(MemberFlags))
				{
					if (lProperty.GetIndexParameters().Length > 0 || !lProperty.CanRead || !lProperty.CanWrite)
					{
						continue;
					}
					bool lMarked = lProperty.IsDefined(typeof(SerializeField), true) || lProperty.IsDefined(typeof(fsPropertyAttribute), true);
					if (lMarked || (lProperty.GetGetMethod() != null && lProperty.GetSetMethod() != null))
					{
						lMembers.Add(lProperty);
					}
				}
			}
			return lMembers;
		}

		static string MemberName(MemberInfo member)
		{
			fsPropertyAttribute lAttribute = (fsPropertyAttribute)Attribute.GetCustomAttribute(member, typeof(fsPropertyAttribute), true);
			return lAttribute != null && !string.IsNullOrEmpty(lAttribute.Name) ? lAttribute.Name : member.Name;
		}

		static Type MemberType(MemberInfo member)
		{
			FieldInfo lField = member as FieldInfo;
			return lField != null ? lField.FieldType : ((PropertyInfo)member).PropertyType;
		}

		static object GetValue(MemberInfo member, object instance)
		{
			FieldInfo lField = member as FieldInfo;
			return lField != null ? lField.GetValue(instance) : ((PropertyInfo)member).GetValue(instance, null);
		}

		static void SetValue(MemberInfo member, object instance, object value)
		{
			FieldInfo lField = member as FieldInfo;
			if (lField != null)
			{
				lField.SetValue(instance, value);
			}
			else
			{
				((PropertyInfo)member).SetValue(instance, value, null);
			}
		}
	}
}
