/*
 * Component lookup helpers that throw MissingComponentException instead of returning null, and
 * that walk up the parent chain. Also copies a component's public state onto another GameObject by
 * reflection.
 */
using UnityEngine;
using System;
using System.Reflection;

namespace SOLLETRO{
	public static class GameObjectUtils
	{
		public static T[] FindObjectsOfType<T>() {
			return UnityEngine.Object.FindObjectsOfType(typeof(T)) as T[];
		}
		
		/// <summary>
		/// Returns the first ancestor of type "T"
		/// </summary>
		public static T FirstAncestorOfType<T>(GameObject gameObject) where T : Component
		{
			var parentTransform = gameObject.transform.parent;
			T result = null;
			
			// The assignment inside the condition stores each parent's component. The loop stops
			// at the first parent that has T, or returns null after the root. The object's own
			// components are never checked.
			while (parentTransform != null && (result = parentTransform.GetComponent<T>()) == null)
			{
				parentTransform = parentTransform.parent;
			}
			
			return result;
			
		}
		
		/// <summary>
		/// Returns the first component of type "T" on the object itself or on one of its ancestors
		/// </summary>
		public static T FirstOfType<T>(GameObject gameObject) where T : Component
		{
			var parentTransform = gameObject.transform;
			T result = null;
			
			// This is the same walk as FirstAncestorOfType, but it starts at the object itself, so
			// its own component wins over its ancestors' components.
			while (parentTransform != null && (result = parentTransform.GetComponent<T>()) == null)
			{
				parentTransform = parentTransform.parent;
			}
			
			return result;
			
		}
		
		public static T GetComponent<T>(GameObject gameObject) where T : Component
		{
			T component = gameObject.GetComponent<T>();
			if(component == null){
				throw new MissingComponentException(typeof(T)+" missing.");	
			}
			return component;
		}
		
		public static T[] GetComponents<T>(GameObject gameObject) where T : Component{
			var components = gameObject.GetComponents<T>();
			// Unity returns an empty array when no component is found, so the length check is what
			// makes that case throw.
			if(components == null || components.Length == 0){
			  throw new MissingComponentException(typeof(T)+" missing.");		
			}
			return components;
		}
		
		public static T FindObjectOfType<T>() where T : Component
		{
			T gdo = UnityEngine.Object.FindObjectOfType<T>();
			if (gdo == null)
			{
				throw new MissingComponentException(typeof(T) + " missing.");
			}
			return gdo;
		}
		
		public static T CopyComponent<T>(T original, GameObject destination) where T : Component
		{
			// The runtime type is used, so a subclass component is copied as the subclass, along
			// with its extra public members.
			System.Type type = original.GetType();
			var dst = destination.GetComponent(type) as T;
			// An existing component of that type on the destination is reused. Only when there is
			// none is a new one added.
			if(!dst){ dst = destination.AddComponent(type) as T;}
			// GetFields returns only public fields, so private serialized fields are not copied.
			FieldInfo[] fields = type.GetFields();
			foreach(FieldInfo field in fields)
			{
				if(field.IsStatic){ continue;}
				field.SetValue(dst, field.GetValue(original));
			}
			PropertyInfo[] properties = type.GetProperties();
			foreach (PropertyInfo property in properties)
			{
				// Read-only properties cannot be set, and the properties named name and density
				// are always left alone.
				if(!property.CanWrite || property.Name == "name" || property.Name == "density"){ continue;}
				property.SetValue(dst, property.GetValue(original,null), null);
			}
			return dst;
		}
		
	}
}
