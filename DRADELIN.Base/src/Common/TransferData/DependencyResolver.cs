using System.Collections.Generic;
using System.Linq;

namespace DRADELIN.Base.Common.TransferData;

/// <summary>
/// Orders tables so that a table comes after every table it depends on; tables in a cycle are
/// listed apart.
/// </summary>
public class DependencyResolver
{
    private Dictionary<string, HashSet<string>> _graph = new();
    private Dictionary<string, int> _inDegree = new();

    public List<string> OrderedTables { get; private set; }
    public List<string> CyclicTables { get; private set; }

    public void ProcessTables(List<TransferItem> items)
    {
        BuildGraph(items);
        // Tables that appear only as a dependency have no items to load, so they are left out.
        OrderedTables = TopologicalSort().Where(t => items.Any(i => i.TableName.ToLower() == t)).ToList();
        // Tables whose in-degree stays above zero after the sort are in a cycle or depend on one,
        // and are missing from OrderedTables.
        CyclicTables = _graph.Keys.Where(t => _inDegree[t] > 0).ToList();
    }

    /// <summary>
    /// Names are lowercased, so tables differing only in letter case become one node.
    /// </summary>
    private void BuildGraph(List<TransferItem> items)
    {
        _graph.Clear();
        _inDegree.Clear();

        foreach (var item in items)
        {
            // A table that appears only as a dependency still gets a node with in-degree 0, so the
            // sort can run; ProcessTables leaves it out of OrderedTables.
            if (!_graph.ContainsKey(item.TableName.ToLower()))
                _graph[item.TableName.ToLower()] = new HashSet<string>();

            if (!_inDegree.ContainsKey(item.TableName.ToLower()))
                _inDegree[item.TableName.ToLower()] = 0;

            foreach (var dep in item.DependentProperties ?? new List<DependentProperty>())
            {
                if (!_graph.ContainsKey(dep.TableName.ToLower()))
                    _graph[dep.TableName.ToLower()] = new HashSet<string>();

                if (!_inDegree.ContainsKey(dep.TableName.ToLower()))
                    _inDegree[dep.TableName.ToLower()] = 0;

                // Если связь добавлена впервые, увеличиваем _inDegree
                if (_graph[dep.TableName.ToLower()].Add(item.TableName.ToLower()))
                {
                    _inDegree[item.TableName.ToLower()]++; // Увеличиваем _inDegree
                }
            }
        }
    }


    private List<string> TopologicalSort()
    {
        List<string> result = new();
        // Tables without dependencies start the queue and keep first-seen order among themselves.
        Queue<string> queue = new(_graph.Keys.Where(t => _inDegree[t] == 0));

        while (queue.Count > 0)
        {
            var current = queue.Dequeue();
            result.Add(current);

            foreach (var neighbor in _graph[current])
            {
                // Decrementing changes _inDegree itself, so the counts left after the sort are
                // what identify the cyclic tables.
                _inDegree[neighbor]--;

                if (_inDegree[neighbor] == 0)
                {
                    queue.Enqueue(neighbor);
                }
            }
        }

        return result;
    }
}
