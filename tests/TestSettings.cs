// The tests share process-wide state (trace listeners, environment variables, the thread pool the
// gRPC transport blocks threads of, fixed program-data folders): they run one class at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
