/*
 * Wraps one registered researchable as a graph node that, once Resolve runs, is linked both ways
 * to the nodes its dependency keys name, looked up through ScienceManager. Both link lists stay
 * null until a first link is added.
 */
using Shared;
using static ModLoader;
using Welremex;
using UnityEngine;
using System.Collections.Generic;

namespace Server.Science
{
    public class ResolvedResearchable
    {
        public IResearchable researchable;
        public IList<ResolvedResearchable> dependencies;
        public IList<ResolvedResearchable> providesfor;
		public ResolvedResearchable(IResearchable researchable)
            : base()
		{
            this.researchable = researchable;
		}
        /// <summary>
        /// Must run only after every researchable is registered, because each key is looked up in
        /// the manager's table. An unknown key just logs a warning and leaves that edge out. A
        /// second call adds every link again.
        /// </summary>
        public void Resolve(){
            IList<string> dependencies = researchable.GetDependencies();
            if (dependencies != null) {
                for (int i = 0, iCount = dependencies.Count; i < iCount; i++) {
                    string key = dependencies[i];
                    if (ScienceManager.TryGetResearchable (key, out ResolvedResearchable dependency)) {
                        dependency.AddProvidesFor (this);
                        this.AddDependency (dependency);
                        continue;
                    }
                    Log.WriteWarning ("Could not find dependency {0}", key);
                }
            }
        }

        public void AddProvidesFor (ResolvedResearchable other)
        {
            if (providesfor == null) {
                providesfor = new List<ResolvedResearchable>();
            }
            providesfor.Add(other);
        }
        public void AddDependency (ResolvedResearchable other)
        {
            if (dependencies == null) {
                dependencies = new List<ResolvedResearchable>();
            }
            dependencies.Add(other);
        }
    }
}
