/*
 * Binds a class's fields to a JSON settings file or to a named child object within it. The file is
 * loaded through FileCache, then fields chosen by the AutoVariable and NonAutoVariable attributes
 * are filled by reflection, with attribute defaults for missing keys. ToJSON and AutoSerialize
 * write the current field values back. Instances built with a file name register with
 * VariablesTracker, so a global reload repeats LoadFile, LoadAutoVariables and
 * ReloadSettingsExtension in that order.
 */
using System;
using System.Reflection;
using Welremex;
using Welremex.JSON;

namespace General.Settings
{
	public class VariablesHelper : IVariableTrackable
	{
		protected JSONNode activeNode
		{
			get
			{
				if (this.subNode != null)
				{
					return this.subNode;
				}
				return this.rootSettingsNode;
			}
		}

		/// <summary>
		/// Because loading happens here, a derived class's ReloadSettingsExtension override runs
		/// after that class's field initializers but before its constructor body.
		/// </summary>
		public VariablesHelper(string file, string subfile = null)
		{
			this.file = file;
			this.subfile = subfile;
			this.ReloadSettings();
			VariablesTracker.Add(this);
		}

		/// <summary>
		/// Loads nothing and is not tracked; the caller must call LoadFile and LoadAutoVariables
		/// itself.
		/// </summary>
		public VariablesHelper()
		{
		}

		public void LoadFile(string file, string subFile, bool errorIfNonExistent = true)
		{
			this.file = file;
			// A cache hit skips parsing entirely; otherwise the freshly parsed root is cached for
			// the next helper using this file.
			if (FileCache.TryGet(file, out this.rootSettingsNode))
			{
				this.SelectSubNode(subFile);
				return;
			}
			if (JSON.Deserialize(file, out this.rootSettingsNode, errorIfNonExistent))
			{
				FileCache.Add(file, this.rootSettingsNode);
				this.SelectSubNode(subFile);
				return;
			}
			if (errorIfNonExistent)
			{
				Log.WriteException(new ArgumentOutOfRangeException("file", file, "file does not exist"));
			}
		}

		private void SelectSubNode(string nodeName)
		{
			// A null name keeps whatever subNode and subfile were selected before.
			if (nodeName == null)
			{
				return;
			}
			this.subfile = nodeName;
			this.subNode = this.rootSettingsNode[nodeName];
		}

		public T GetAs<T>(string name)
		{
			T result;
			try
			{
				result = this.activeNode[name].GetAs<T>();
			}
			catch (Exception)
			{
				Log.WriteError("Failed to get variable [{0}] for file [{1}] of type single", name, this.file);
				result = default(T);
			}
			return result;
		}

		/// <summary>
		/// Only a missing key returns false; a failing conversion is not caught here.
		/// </summary>
		public bool TryGetAs<T>(string name, out T result)
		{
			JSONNode child;
			if (this.activeNode.TryGetChild(name, out child))
			{
				result = child.GetAs<T>();
				return true;
			}
			result = default(T);
			return false;
		}

		public T GetAsOrDefault<T>(string name, T def)
		{
			JSONNode child;
			if (this.activeNode.TryGetChild(name, out child))
			{
				return child.GetAs<T>();
			}
			return def;
		}

		/// <summary>
		/// Changes only the in-memory node; nothing is written to disk here.
		/// </summary>
		public void SetAs<T>(string name, T item)
		{
			this.activeNode.SetAs<T>(name, item);
		}

		public virtual void ReloadSettings()
		{
			this.LoadFile(this.file, this.subfile, true);
			this.LoadAutoVariables(this, true);
			this.ReloadSettingsExtension();
		}

		public virtual void ReloadSettingsExtension()
		{
		}

		public virtual void AutoSerialize()
		{
			if (this.subNode != null)
			{
				// The fields go into the sub-node in place; the rest of the file stays.
				this.subNode.SetAs<JSONNode>(this.ToJSON());
				JSON.Serialize(this.file, this.rootSettingsNode, 2);
				return;
			}
			// Without a sub-node the file is rewritten from the field snapshot alone, so keys not
			// backed by auto fields are not kept.
			JSON.Serialize(this.file, this.ToJSON(), 2);
		}

		public JSONNode ToJSON()
		{
			JSONNode node = new JSONNode(NodeType.Object);
			// The open generic SetAs is taken once and closed per field type, so each value is
			// stored with its declared type rather than as object.
			MethodInfo setAsMethod = new Func<string, object, JSONNode>(node.SetAs<object>).Method.GetGenericMethodDefinition();
			// A class-level AutoVariable makes every instance field a candidate unless it carries
			// NonAutoVariable; otherwise only fields with their own AutoVariable are written.
			bool allFieldsAuto = Attribute.GetCustomAttribute(base.GetType(), typeof(AutoVariable)) != null;
			object[] arguments = new object[2];
			// Private fields of base classes are not returned, but the protected ones declared on
			// VariablesHelper are, which is why those carry NonAutoVariable.
			foreach (FieldInfo fieldInfo in base.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				string name = fieldInfo.Name;
				if (!allFieldsAuto || Attribute.GetCustomAttribute(fieldInfo, typeof(NonAutoVariable)) == null)
				{
					AutoVariable autoVariable = Attribute.GetCustomAttribute(fieldInfo, typeof(AutoVariable)) as AutoVariable;
					if (allFieldsAuto || autoVariable != null)
					{
						arguments[0] = name;
						arguments[1] = fieldInfo.GetValue(this);
						if (fieldInfo.FieldType.IsEnum)
						{
							arguments[1] = Welremex.Extensions.ChangeType<string>(arguments[1]);
							setAsMethod.MakeGenericMethod(new Type[]
							{
								typeof(string)
							}).Invoke(node, arguments);
						}
						else
						{
							setAsMethod.MakeGenericMethod(new Type[]
							{
								fieldInfo.FieldType
							}).Invoke(node, arguments);
						}
					}
				}
			}
			return node;
		}

		public bool LoadAutoVariables(object obj, bool errorIfNonExistent = true)
		{
			// Becomes true when at least one missing key was filled from its attribute default.
			bool result = false;
			MethodInfo getAsMethod = typeof(JSONNode).GetMethod("GetAs", new Type[0]);
			MethodInfo changeTypeMethod = typeof(Welremex.Extensions).GetMethod("ChangeType", new Type[]
			{
				typeof(object)
			});
			bool allFieldsAuto = Attribute.GetCustomAttribute(obj.GetType(), typeof(AutoVariable)) != null;
			foreach (FieldInfo fieldInfo in obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				string name = fieldInfo.Name;
				string defaultValue = null;
				if (!allFieldsAuto || Attribute.GetCustomAttribute(fieldInfo, typeof(NonAutoVariable)) == null)
				{
					AutoVariable autoVariable = Attribute.GetCustomAttribute(fieldInfo, typeof(AutoVariable)) as AutoVariable;
					if (autoVariable != null && autoVariable.defaultValue != null)
					{
						defaultValue = autoVariable.defaultValue;
					}
					if (autoVariable != null || allFieldsAuto)
					{
						Type fieldType = fieldInfo.FieldType;
						JSONNode child;
						// Values come from this helper's activeNode even when obj is another
						// object; a null node counts as a missing key.
						if (this.activeNode != null && this.activeNode.TryGetChild(name, out child))
						{
							fieldInfo.SetValue(obj, getAsMethod.MakeGenericMethod(new Type[]
							{
								fieldType
							}).Invoke(child, null));
						}
						else if (defaultValue != null)
						{
							// E.g. [AutoVariable("5")] on an int field absent from the file passes
							// "5" to ChangeType closed over int and assigns the result.
							result = true;
							fieldInfo.SetValue(obj, changeTypeMethod.MakeGenericMethod(new Type[]
							{
								fieldType
							}).Invoke(null, new object[]
							{
								defaultValue
							}));
						}
						else if (errorIfNonExistent)
						{
							// A missing key with no default leaves the field unchanged.
							Log.WriteWarning("Could not find autovariable named [{0}] in file [{1}]:[{2}]", name, this.file, this.subfile);
						}
					}
				}
			}
			return result;
		}

		public static void ReloadVariables()
		{
			Log.Write("Reloading variables...");
			VariablesTracker.ReloadVariables();
		}

		[NonAutoVariable]
		protected JSONNode rootSettingsNode;

		[NonAutoVariable]
		protected JSONNode subNode;

		[NonAutoVariable]
		protected string file;

		[NonAutoVariable]
		protected string subfile;
	}
}
