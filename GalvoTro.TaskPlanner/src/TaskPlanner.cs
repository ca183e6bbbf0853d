namespace GalvoTro.TaskPlanner
{
    /// <summary>
    /// Tasks, the resources they are assigned to, and finish-to-start precedence between them.
    /// After every change each task starts at its requested start, or at the latest end of its
    /// direct precedents when that is later; so moving, lengthening or unlinking a task moves its
    /// successors, later or back. Methods given a task that is not in the planner only store the
    /// value on that task, and relations or assignments with it are ignored.
    /// </summary>
    public class TaskPlanner
    {
        private readonly object _sync = new();
        private readonly List<TaskBase> _tasks = new();
        private readonly Dictionary<TaskBase, List<TaskBase>> _precedents = new();
        private readonly Dictionary<TaskBase, List<TaskBase>> _dependants = new();
        private readonly Dictionary<object, List<TaskBase>> _tasksByResource = new();
        private readonly List<object> _resources = new();

        /// <summary>
        /// Date and time that task offsets count from.
        /// </summary>
        public DateTime Start { get; set; } = DateTime.Now;

        /// <summary>
        /// Snapshot in the order tasks were added.
        /// </summary>
        public IEnumerable<TaskBase> Tasks
        {
            get { lock (_sync) return _tasks.ToArray(); }
        }

        /// <summary>
        /// Resources that have at least one task assigned, in order of first assignment.
        /// </summary>
        public IEnumerable<object> Resources
        {
            get { lock (_sync) return _resources.ToArray(); }
        }

        public void Add(TaskBase task)
        {
            lock (_sync)
            {
                if (task is null || _precedents.ContainsKey(task))
                {
                    return;
                }
                _tasks.Add(task);
                _precedents[task] = new List<TaskBase>();
                _dependants[task] = new List<TaskBase>();
                Schedule();
            }
        }

        /// <summary>
        /// Removes the task with its relations and assignments; its successors may move back.
        /// </summary>
        public void Delete(TaskBase task)
        {
            lock (_sync)
            {
                if (task is null || !_precedents.ContainsKey(task))
                {
                    return;
                }
                foreach (var precedent in _precedents[task])
                {
                    _dependants[precedent].Remove(task);
                }
                foreach (var dependant in _dependants[task])
                {
                    _precedents[dependant].Remove(task);
                }
                _precedents.Remove(task);
                _dependants.Remove(task);
                _tasks.Remove(task);
                foreach (var resource in _tasksByResource.Where(r => r.Value.Remove(task) && r.Value.Count == 0).Select(r => r.Key).ToList())
                {
                    _tasksByResource.Remove(resource);
                    _resources.Remove(resource);
                }
                Schedule();
            }
        }

        public void Assign(TaskBase task, object resource)
        {
            lock (_sync)
            {
                if (task is null || resource is null || !_precedents.ContainsKey(task))
                {
                    return;
                }
                if (!_tasksByResource.TryGetValue(resource, out var tasks))
                {
                    _tasksByResource[resource] = tasks = new List<TaskBase>();
                    _resources.Add(resource);
                }
                if (!tasks.Contains(task))
                {
                    tasks.Add(task);
                }
            }
        }

        public IEnumerable<TaskBase> TasksOf(object resource)
        {
            lock (_sync)
            {
                return resource is not null && _tasksByResource.TryGetValue(resource, out var tasks)
                    ? tasks.ToArray()
                    : Array.Empty<TaskBase>();
            }
        }

        /// <summary>
        /// Makes dependant start no earlier than precedent ends. A null task, a task outside the
        /// planner, a task related to itself or a link that would close a cycle is ignored.
        /// </summary>
        public void Relate(TaskBase precedent, TaskBase dependant)
        {
            lock (_sync)
            {
                if (precedent is null || dependant is null || precedent == dependant
                    || !_precedents.ContainsKey(precedent) || !_precedents.ContainsKey(dependant)
                    || _dependants[precedent].Contains(dependant) || Reaches(dependant, precedent))
                {
                    return;
                }
                _dependants[precedent].Add(dependant);
                _precedents[dependant].Add(precedent);
                Schedule();
            }
        }

        /// <summary>
        /// Removes the precedence between the two tasks, whichever of them comes first: without
        /// cycles at most one of the two directions exists.
        /// </summary>
        public void Unrelate(TaskBase task1, TaskBase task2)
        {
            lock (_sync)
            {
                if (task1 is null || task2 is null || !_precedents.ContainsKey(task1) || !_precedents.ContainsKey(task2))
                {
                    return;
                }
                var removed = _dependants[task1].Remove(task2) | _precedents[task2].Remove(task1)
                            | _dependants[task2].Remove(task1) | _precedents[task1].Remove(task2);
                if (removed)
                {
                    Schedule();
                }
            }
        }

        public IEnumerable<TaskBase> DirectPrecedentsOf(TaskBase task)
        {
            lock (_sync)
            {
                return task is not null && _precedents.TryGetValue(task, out var precedents)
                    ? precedents.ToArray()
                    : Array.Empty<TaskBase>();
            }
        }

        /// <summary>
        /// The task keeps its duration; it still cannot start before its precedents end.
        /// </summary>
        public void SetStart(TaskBase task, TimeSpan start)
        {
            lock (_sync)
            {
                task.RequestedStart = start;
                task.Start = start;
                Schedule();
            }
        }

        /// <summary>
        /// Changes the duration so the task ends there; an end before the start gives a zero
        /// duration.
        /// </summary>
        public void SetEnd(TaskBase task, TimeSpan end)
        {
            lock (_sync)
            {
                task.Duration = end > task.Start ? end - task.Start : TimeSpan.Zero;
                Schedule();
            }
        }

        /// <summary>
        /// A negative duration counts as zero.
        /// </summary>
        public void SetDuration(TaskBase task, TimeSpan duration)
        {
            lock (_sync)
            {
                task.Duration = duration > TimeSpan.Zero ? duration : TimeSpan.Zero;
                Schedule();
            }
        }

        /// <summary>
        /// Progress is kept between 0 and 1.
        /// </summary>
        public void SetComplete(TaskBase task, float complete)
        {
            lock (_sync)
            {
                task.Complete = float.IsNaN(complete) ? 0f : Math.Clamp(complete, 0f, 1f);
            }
        }

        private bool Reaches(TaskBase from, TaskBase to)
        {
            var pending = new Stack<TaskBase>(new[] { from });
            var seen = new HashSet<TaskBase>();
            while (pending.Count > 0)
            {
                var task = pending.Pop();
                if (task == to)
                {
                    return true;
                }
                if (seen.Add(task))
                {
                    _dependants[task].ForEach(pending.Push);
                }
            }
            return false;
        }

        /// <summary>
        /// Places the tasks in precedence order (the links hold no cycle), each at the later of its
        /// requested start and its precedents' latest end.
        /// </summary>
        private void Schedule()
        {
            var waiting = _tasks.ToDictionary(t => t, t => _precedents[t].Count);
            var ready = new Queue<TaskBase>(_tasks.Where(t => waiting[t] == 0));
            while (ready.Count > 0)
            {
                var task = ready.Dequeue();
                var start = task.RequestedStart;
                foreach (var precedent in _precedents[task])
                {
                    if (precedent.End > start)
                    {
                        start = precedent.End;
                    }
                }
                task.Start = start;
                foreach (var dependant in _dependants[task])
                {
                    if (--waiting[dependant] == 0)
                    {
                        ready.Enqueue(dependant);
                    }
                }
            }
        }
    }
}
