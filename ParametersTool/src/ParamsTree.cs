/*
 * Groups parameters into a tree by their dot-separated names. LoadParameter sorts by name and
 * passes each parameter to AddParameterInTree. That method walks down from this node, finding or
 * creating one child for each name segment except the last, and adds the parameter where it stops.
 * "Laser.Head.Power" lands in Head under Laser.
 */
using Parameters.Interface;
using System.Collections.Generic;
using System.Linq;

namespace ParametersTool;

public class ParamsTree
{
    public string NodeName;
    public List<ParamsTree> Children;
    public List<IParameter> Parameters;

    public ParamsTree(string nodeName)
    {
        this.NodeName = nodeName;
        this.Children = new List<ParamsTree>();
        this.Parameters = new List<IParameter>();
    }

    public void LoadParameter(List<IParameter> parameters)
    {
        foreach (var parameter in parameters.OrderBy(e => e.Name))
        {
            AddParameterInTree(parameter);
        }
    }

    void AddParameterInTree(IParameter parameter)
    {
        ParamsTree tree = this;
        var parameterNodes = ParameterNodes(parameter.Name);

        for (int i = 0; i < parameterNodes.Count; i++)
        {
            var nodeName = parameterNodes[i];

            if (i == parameterNodes.Count - 1)
            {
                tree.Parameters.Add(parameter);
            }
            else
            {
                // The match is exact and case-sensitive, so "Laser" and "laser" become separate
                // children. A name without dots lands directly in this node's Parameters.
                var treeNode = tree.Children.FirstOrDefault(p => p.NodeName.Equals(nodeName));
                if (treeNode == null)
                {
                    treeNode = new ParamsTree(nodeName);
                    tree.Children.Add(treeNode);
                }
                tree = treeNode;
            }
        }
    }

    static List<string> ParameterNodes(string parameterName)
    {
        return parameterName.Split('.').ToList();
    }
}
