/*
 * Sets a model's member by name through reflection. SetField targets non-public instance fields
 * and SetProperty targets public instance properties, converting the value to int, string or
 * double; an unknown name or other type changes nothing.
 */
using System.Reflection;
using UnityEngine;

public class BaseModel<T> {
	public void SetField(string key, object data)
	{
		//フィールドの値をみる
		var type = this.GetType();
		var field = type.GetField(key, BindingFlags.Instance | BindingFlags.NonPublic);

		//フィールドが見つからない場合
		if (field == null)
		{
			return;
		}

		//int型の場合
		if (field.FieldType == typeof(int))
		{
			// Parsing ToString accepts a boxed long or a numeric string, while "3.5" throws
			// FormatException.
			field.SetValue(this, int.Parse(data.ToString()));
		}
		else if (field.FieldType == typeof(string))
		{
			field.SetValue(this, (string)data);
		}
		else if (field.FieldType == typeof(double))
		{
			// A boxed int or long is converted as well as a boxed double.
			field.SetValue(this, System.Convert.ToDouble(data));
		}
	}

	public void SetProperty(string key, object data)
	{
		//プロパティの値をみる
		var type = this.GetType();
		var property = type.GetProperty(key, BindingFlags.Instance | BindingFlags.Public);

		//プロパティが見つからない場合
		if (property == null)
		{
			return;
		}

		//int型の場合
		if (property.PropertyType == typeof(int))
		{
			property.SetValue(this, int.Parse(data.ToString()), null);
		}
		else if (property.PropertyType == typeof(string))
		{
			property.SetValue(this, (string)data, null);
		}
		else if (property.PropertyType == typeof(double))
		{
			property.SetValue(this, System.Convert.ToDouble(data), null);
		}
	}
}
