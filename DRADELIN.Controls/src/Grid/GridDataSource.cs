/*
 * Contracts for paged grid data: a source returns a window of rows with horizontal and vertical
 * headers, and raises DataUpdated on change.
 */
using System;
using System.Collections.Generic;

namespace DRADELIN.Controls.Grid
{
  public interface IGridDataSource<TData, THHeader, TVHeader>
  {
    Tuple<long, long, IEnumerable<List<TData>>, IEnumerable<THHeader>, IEnumerable<TVHeader>> LoadData(int vSkip, int vTake, int hSkip, int hTake);  

    event Action DataUpdated;
  }

  public interface ICachedGridDataSource<TData, THHeader, TVHeader>:IGridDataSource<TData, THHeader, TVHeader>
  {
    /// <summary>
    /// Like LoadData, but without the two leading long values.
    /// </summary>
    Tuple<IEnumerable<List<TData>>, IEnumerable<THHeader>, IEnumerable<TVHeader>> LoadCachedData(int vSkip, int vTake, int hSkip, int hTake);
  }

}
