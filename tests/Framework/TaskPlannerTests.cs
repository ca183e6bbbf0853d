/*
 * Checks the task planner's scheduling rules on two tasks of 10 s and 5 s. Relating them pushes
 * the successor's start to the predecessor's end and keeps following later changes, while
 * unrelating restores the successor's own start. A relation that would form a cycle is not added,
 * and deleting a task drops its links and resource assignments.
 */
using GalvoTro.TaskPlanner;
using Xunit;

namespace Tests.Framework;

public class TaskPlannerTests
{
    /// <summary>
    /// A bare TaskBase subclass, so tasks can be created.
    /// </summary>
    private sealed class Job : TaskBase { }

    private static (TaskPlanner planner, Job first, Job second) TwoTasks()
    {
        var planner = new TaskPlanner();
        Job first = new() { Name = "first" }, second = new() { Name = "second" };
        planner.Add(first);
        planner.Add(second);
        planner.SetDuration(first, TimeSpan.FromSeconds(10));
        planner.SetDuration(second, TimeSpan.FromSeconds(5));
        return (planner, first, second);
    }

    [Fact]
    public void Relation_PushesSuccessorAfterPredecessorAndFollowsItsChanges()
    {
        var (planner, first, second) = TwoTasks();
        planner.Relate(first, second);
        // first runs from 0 to 10 s, so second is moved to start at 10 s.
        Assert.Equal(TimeSpan.FromSeconds(10), second.Start);

        planner.SetStart(first, TimeSpan.FromSeconds(20));
        // A start of 20 s and an end of 40 s give first a 20 s duration; second, 5 s long, moves
        // to 40–45 s.
        planner.SetEnd(first, TimeSpan.FromSeconds(40));
        Assert.Equal(TimeSpan.FromSeconds(20), first.Duration);
        Assert.Equal(TimeSpan.FromSeconds(40), second.Start);
        Assert.Equal(TimeSpan.FromSeconds(45), second.End);
        Assert.Same(first, Assert.Single(planner.DirectPrecedentsOf(second)));

        // Unrelate takes the two tasks in either order; the successor goes back to its own start.
        planner.Unrelate(second, first);
        Assert.Empty(planner.DirectPrecedentsOf(second));
        Assert.Equal(TimeSpan.Zero, second.Start);
    }

    [Fact]
    public void Relate_RefusesCycles_AndDeleteDropsLinksAndResources()
    {
        var (planner, first, second) = TwoTasks();
        var robot = new object();
        planner.Relate(first, second);
        // The reverse link would form a cycle, so it is not added and first keeps no predecessors.
        planner.Relate(second, first);
        Assert.Empty(planner.DirectPrecedentsOf(first));

        planner.Assign(second, robot);
        Assert.Same(second, Assert.Single(planner.TasksOf(robot)));
        planner.Delete(second);
        Assert.Empty(planner.TasksOf(robot));
        // With its only task deleted, the robot no longer appears as a resource.
        Assert.Empty(planner.Resources);
        Assert.Same(first, Assert.Single(planner.Tasks));
    }
}
