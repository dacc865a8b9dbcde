/*
 * Calls static methods on a type named ShaderUtil through reflection and wraps them as Material
 * extensions for counting, naming, reading and writing shader properties by index. The static
 * constructor fills a name-to-method table once, and every wrapper goes through Call.
 * Get/SetProperty dispatch on the property type number to the matching Material getter or setter.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class ShaderUtilInterface
{
	public static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

	static ShaderUtilInterface()
	{
		var assembly = AppDomain.CurrentDomain.GetAssemblies()
			.FirstOrDefault(a => a.GetTypes().Any(t => t.Name == "ShaderUtil"));
				
		if(assembly != null)
		{
			var ShaderUtilType = assembly.GetTypes().FirstOrDefault(t => t.Name == "ShaderUtil");

			const BindingFlags bindingFlags = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;

			foreach(var m in ShaderUtilType.GetMethods(bindingFlags))
			{
				// Keyed by name only, so among overloads the last one enumerated wins.
				methods[m.Name] = m;
			}
		}
	}

	public static List<Texture> GetTextures(this Material shader)
	{
		List<Texture> result = new List<Texture>();

		int numProperties = shader.GetPropertyCount();
		for(int i=0;i<numProperties;i++)
		{
			int type = shader.GetPropertyType(i);

			switch(type)
			{
				case (int)ShaderPropertyType.TexEnv:
					// A texture slot with nothing assigned yields null, and that null is still
					// added.
					result.Add(shader.GetProperty(i) as Texture);
					break;
			}
		}

		return result;
	}

	public static int GetPropertyCount(this Material shader)
	{
		// Each query passes the material's shader, not the material itself.
		return Call<int>("GetPropertyCount", shader.shader);
	}

	public static int GetPropertyType(this Material shader, int index)
	{
		return Call<int>("GetPropertyType", shader.shader, index);
	}

	public static string GetPropertyName(this Material shader, int index)
	{
		return Call<string>("GetPropertyName", shader.shader, index);
	}

	public static void SetProperty(this Material material, int index, object value)
	{
		string name = material.GetPropertyName(index);
		int type = material.GetPropertyType(index);

		switch(type)
		{
		// The casts unbox, so value must be exactly the listed type; for example, a double for a
		// Float slot throws InvalidCastException. Unknown types are ignored.
		case (int)ShaderPropertyType.Color:
			material.SetColor(name, (Color)value);
			break;
		case (int)ShaderPropertyType.Vector:
			material.SetVector(name, (Vector4)value);
			break;
		case (int)ShaderPropertyType.Float:
			material.SetFloat(name, (float)value);
			break;
		case (int)ShaderPropertyType.Range:
			material.SetFloat(name, (float)value);
			break;
		case (int)ShaderPropertyType.TexEnv:
			material.SetTexture(name, (Texture)value);
			break;
		}
	}

	public static object GetProperty(this Material material, int index)
	{
		string name = material.GetPropertyName(index);
		int type = material.GetPropertyType(index);

		switch(type)
		{
		case (int)ShaderPropertyType.Color:
			return material.GetColor(name);
		case (int)ShaderPropertyType.Vector:
			return material.GetVector(name);
		case (int)ShaderPropertyType.Float:
		case (int)ShaderPropertyType.Range:
			return material.GetFloat(name);
		case (int)ShaderPropertyType.TexEnv:
			return material.GetTexture(name);
		}
		return null;
	}

    public static T Call<T>(string name, params object[] parameters)
	{
		// Invokes the method statically with a null target; the result is cast to T, which throws
		// if it does not match.
		return (T)methods[name].Invoke(null, parameters);
	}
}
