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

		public VariablesHelper(string file, string subfile = null)
		{
			this.file = file;
			this.subfile = subfile;
			this.ReloadSettings();
			VariablesTracker.Add(this);
		}

		public VariablesHelper()
		{
		}

		public void LoadFile(string file, string subFile, bool errorIfNonExistent = true)
		{
			this.file = file;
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

		public bool TryGetAs<T>(string name, out T result)
		{
			JSONNode jsonnode;
			if (this.activeNode.TryGetChild(name, out jsonnode))
			{
				result = jsonnode.GetAs<T>();
				return true;
			}
			result = default(T);
			return false;
		}

		public T GetAsOrDefault<T>(string name, T def)
		{
			JSONNode jsonnode;
			if (this.activeNode.TryGetChild(name, out jsonnode))
			{
				return jsonnode.GetAs<T>();
			}
			return def;
		}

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
			JSON.Serialize(this.file, this.ToJSON(), 2);
		}

		public JSONNode ToJSON()
		{
			JSONNode jsonnode = new JSONNode(NodeType.Object);
			MethodInfo methodInfo = new Func<string, object, JSONNode>(jsonnode.SetAs<object>).Method.GetGenericMethodDefinition();
			bool flag = Attribute.GetCustomAttribute(base.GetType(), typeof(AutoVariable)) != null;
			object[] array = new object[2];
			foreach (FieldInfo fieldInfo in base.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				string name = fieldInfo.Name;
				if (!flag || Attribute.GetCustomAttribute(fieldInfo, typeof(NonAutoVariable)) == null)
				{
					AutoVariable autoVariable = Attribute.GetCustomAttribute(fieldInfo, typeof(AutoVariable)) as AutoVariable;
					if (flag || autoVariable != null)
					{
						array[0] = name;
						array[1] = fieldInfo.GetValue(this);
						if (fieldInfo.FieldType.IsEnum)
						{
							array[1] = Welremex.Extensions.ChangeType<string>(array[1]);
							methodInfo.MakeGenericMethod(new Type[]
							{
								typeof(string)
							}).Invoke(jsonnode, array);
						}
						else
						{
							methodInfo.MakeGenericMethod(new Type[]
							{
								fieldInfo.FieldType
							}).Invoke(jsonnode, array);
						}
					}
				}
			}
			return jsonnode;
		}

		public bool LoadAutoVariables(object obj, bool errorIfNonExistent = true)
		{
			bool result = false;
			MethodInfo methodInfo = typeof(JSONNode).GetMethod("GetAs", new Type[0]);
			MethodInfo method = typeof(Welremex.Extensions).GetMethod("ChangeType", new Type[]
			{
				typeof(object)
			});
			bool flag = Attribute.GetCustomAttribute(obj.GetType(), typeof(AutoVariable)) != null;
			foreach (FieldInfo fieldInfo in obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				string name = fieldInfo.Name;
				string text = null;
				if (!flag || Attribute.GetCustomAttribute(fieldInfo, typeof(NonAutoVariable)) == null)
				{
					AutoVariable autoVariable = Attribute.GetCustomAttribute(fieldInfo, typeof(AutoVariable)) as AutoVariable;
					if (autoVariable != null && autoVariable.defaultValue != null)
					{
						text = autoVariable.defaultValue;
					}
					if (autoVariable != null || flag)
					{
						Type fieldType = fieldInfo.FieldType;
						JSONNode jsonnode;
						if (this.activeNode != null && this.activeNode.TryGetChild(name, out jsonnode))
						{
							fieldInfo.SetValue(obj, methodInfo.MakeGenericMethod(new Type[]
							{
								fieldType
							}).Invoke(jsonnode, null));
						}
						else if (text != null)
						{
							result = true;
							fieldInfo.SetValue(obj, method.MakeGenericMethod(new Type[]
							{
								fieldType
							}).Invoke(null, new object[]
							{
								text
							}));
						}
						else if (errorIfNonExistent)
						{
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
