using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Data.QueryBuilder.Clauses;


namespace LorsaRa.Data.QueryBuilder
{
  /// <summary>
  /// Defines query builder.
  /// </summary>
  public class QueryBuilder
    : NotifyPropertyChange, ICloneable
  {
    #region Private members

    /// <summary>
    /// Indicates whether query has to be rebuild with next access to query string.
    /// </summary>
    private bool _needBuildQuery;

    /// <summary>
    /// All column names that have to be selected.
    /// </summary>
    /// <remarks>If empty, all columns are returned.</remarks>
    private NotifyChangeList<string> _selectedColumns;

    /// <summary>
    /// Selected table.
    /// </summary>
    private NotifyChangeList<Tuple<string, string>> _selectedTables;

    /// <summary>
    /// Order by columns.
    /// </summary>
    private NotifyChangeList<OrderByClause> _orderByClauses;

    /// <summary>
    /// Group by columns.
    /// </summary>
    private NotifyChangeList<string> _groupByColumns;

    /// <summary>
    /// If query should return distincted values.
    /// </summary>
    private bool _distinct;

    /// <summary>
    /// Way to select records.
    /// </summary>
    private RangeClause _rangeClause = RangeClause.Default;

    /// <summary>
    /// Query.
    /// </summary>
    private StringBuilder _query;

    /// <summary>
    /// All applies for query.
    /// </summary>
    private NotifyChangeList<ApplyClause> _applies;

    /// <summary>
    /// All table joins.
    /// </summary>
    private NotifyChangeList<IJoinClause> _joins;

    /// <summary>
    /// Where clause.
    /// </summary>
    private WhereStatement _where;

    /// <summary>
    /// Having clauses.
    /// </summary>
    private NotifyChangeList<HavingClause> _havingClauses;

    /// <summary>
    /// Inner selects.
    /// </summary>
    private NotifyChangeList<Tuple<string, string>> _innerSelects;

    /// <summary>
    /// Inner column selects.
    /// </summary>
    private NotifyChangeList<Tuple<string, string>> _innerColumnSelects;

    /// <summary>
    /// Value formatter.
    /// </summary>
    private ISQLValueFormatter _sqlValueFormatter;

    /// <summary>
    /// If query record can be sorted.
    /// </summary>
    private bool _sortable = true;

    /// <summary>
    /// Specifies with expressions of query
    /// </summary>
    private NotifyChangeList<Tuple<string, string>> _withDefinitions;

    /// <summary>
    /// Specifies delete statement.
    /// </summary>
    private DeleteStatement _deleteStatement;

    /// <summary>
    /// Column names for pivot.
    /// </summary>
    private string[] _pivotColumnNames;

    /// <summary>
    /// For pivot.
    /// </summary>
    private string _pivotForColumn;

    /// <summary>
    /// Pivot aggregate expression.
    /// </summary>
    private string _pivotAggregateExpression;

    /// <summary>
    /// Specifies if query builder defines PIVOT or UNPIVOT coommand.
    /// </summary>
    private bool _pivot;

    /// <summary>
    /// Sync lock object.
    /// </summary>
    private object _syncLock = new object();

    /// <summary>
    /// Specifies if sql statement is union query.
    /// </summary>
    private Tuple<StringCollection, bool> _union;

    #endregion

    #region Construction

    /// <summary>
    /// Initializes a new instance of the <see cref="QueryBuilder" /> class.
    /// </summary>
    public QueryBuilder(ISQLValueFormatter sqlValueFormatter)
    {
      // The lists must exist before anything else runs, because the formatter factory is a virtual
      // method.
      Init();

      if (TypeHelper.IsNull(sqlValueFormatter))
      {
        // A null formatter is replaced by the culture-aware default, so the validation below only
        // fails if the override returns null.
        sqlValueFormatter = CreateDefaultSQLValueFormatter();
      }

      ValidationHelper.ValidateNonNullArgument(sqlValueFormatter, nameof(sqlValueFormatter));
      _sqlValueFormatter = sqlValueFormatter;
    }


    #endregion

    #region Public methods

    /// <summary>
    /// Specifies if query returns distinct values.
    /// </summary>
    public bool Distinct
    {
      get
      {
        return _distinct;
      }

      set
      {
        lock (_syncLock)
        {
          SetValue(nameof(Distinct), !_distinct.Equals(value), value, ref _distinct);
        }
      }
    }

    /// <summary>
    /// Gets first table from selected table collection.
    /// </summary>
    public string FirstSelectedTable
    {
      get
      {
        if (_selectedTables?.Count > 0)
        {
          var item = _selectedTables[0];
          // An empty or missing alias falls back to the table name.
          string result = item?.Item2;
          if (string.IsNullOrEmpty(result))
          {
            result = item.Item1;
          }

          return result;
        }

        return null;
      }
    }

    /// <summary>
    /// Gets query string, rebuilding it if needed.
    /// </summary>
    public string Query
    {
      get
      {
        lock (_syncLock)
        {
          // The text is built lazily and cached in _query until the next invalidation.
          if (_needBuildQuery)
          {
            BuildQuery();
          }

          // This returns an empty string if the query has never been built.
          if (_query == null)
          {
            return string.Empty;
          }

          return _query.ToString();
        }
      }
    }

    /// <summary>
    /// Iterates thru all selected tables.
    /// </summary>
    public IEnumerable<Tuple<string, string>> SelectedTables => _selectedTables;

    /// <summary>
    /// Iterates thru all selected selects.
    /// </summary>
    public IEnumerable<Tuple<string, string>> SelectedSelects => _innerSelects;

    /// <summary>
    /// Specifies if query can be sorted
    /// </summary>
    public bool Sortable
    {
      get
      {
        return _sortable;
      }

      set
      {
        SetValue(nameof(Sortable), !_sortable.Equals(value), value, ref _sortable);
      }
    }

    /// <summary>
    /// Gets or sets quantity of records to fetch.
    /// </summary>
    public int TopRecords
    {
      get
      {
        return RangeClause.Quantity;
      }

      set
      {
        lock (_syncLock)
        {
          // The offset is kept and only the quantity changes.
          RangeClause = new RangeClause(RangeClause.Offset, value);
        }
      }
    }

    /// <summary>
    /// Defines way and quantity of selected rows.
    /// </summary>
    public RangeClause RangeClause
    {
      get
      {
        return _rangeClause;
      }

      set
      {
        lock (_syncLock)
        {
          SetValue(nameof(RangeClause), _rangeClause != value, value, ref _rangeClause);
        }
      }
    }

    /// <summary>
    /// Gets value formatter.
    /// </summary>
    public ISQLValueFormatter SQLValueFormatter => _sqlValueFormatter;

    /// <summary>
    /// Gets with definitions.
    /// </summary>
    public IEnumerable<Tuple<string, string>> WithDefinitions
    {
      get
      {
        lock (_syncLock)
        {
          return _withDefinitions;
        }
      }
    }

    /// <summary>
    /// Defines apply statement.
    /// </summary>
    /// <param name="applyType"></param>
    /// <param name="queryBuilder"></param>
    /// <param name="applyAlias"></param>
    public void AddApply(ApplyType applyType, QueryBuilder queryBuilder, string applyAlias)
    {
      lock (_syncLock)
      {      
        // WITH expressions of the nested builder are moved up into this builder, because SQL
        // Server does not allow a WITH clause inside a derived expression. Names that already
        // exist here keep this builder's definition.
        foreach(var kvp in queryBuilder._withDefinitions)
        {
          if(!ContainsWith(kvp.Item1))
          {
            AddWith(kvp.Item1, kvp.Item2);
          }
        }

        // This mutates the caller's builder: its WITH definitions are removed, so its own Query no
        // longer contains them.
        queryBuilder.ClearWith();

        _applies.AddNotContained(new ApplyClause(applyType, queryBuilder, applyAlias));
      }
    }

    /// <summary>
    /// Specifies all columns for query.
    /// </summary>
    public void SelectAllColumns()
    {
      lock (_syncLock)
      {
        _selectedColumns.Clear();
      }
    }

    /// <summary>
    /// Specifies the columns for query.
    /// </summary>
    public void SelectColumns(params string[] columns)
    {
      if (columns.IsNullOrEmpty())
      {
        return;
      }

      lock (_syncLock)
      {
        _selectedColumns.AddRange(columns);
      }
    }

    /// <summary>
    /// Specifies same select for count method.
    /// </summary>
    public void SelectCount()
    {
      lock (_syncLock)
      {
        _selectedColumns.Clear();
        // Any selected columns are replaced by the single count expression.
        SelectColumns("count(*)");
      }
    }

    /// <summary>
    /// Specifies same select for count method with alias.
    /// </summary>
    public void SelectCount(string alias)
    {
      lock (_syncLock)
      {
        _selectedColumns.Clear();

        // ReSharper disable once RedundantStringFormatCall
        SelectColumns(alias.IsNullOrEmpty() ? "count(*)" : string.Format("count(*) AS {0}", alias));
      }
    }

    /// <summary>
    /// Gets query for row number retreival. 
    /// </summary>
    public string GetRowNumberQuery(string rowNumberColumn, string columnName, object key)
    {
      // RowNumber statement
      // ROW_NUMBER() OVER(ORDER BY orderByColumns).

      ValidationHelper.ValidateNonNullOrEmptyArgument(rowNumberColumn, nameof(rowNumberColumn));
      ValidationHelper.ValidateNonNullOrEmptyArgument(columnName, nameof(columnName));

      // Validates query counf of order bys.
      if (_orderByClauses.Count == 0)
      {
        throw new InvalidOperationException("RowNumber query can't be generated without order by clause.");
      }

      // Validates query counf of selected tables.
      if (_selectedTables.Count != 1)
      {
        throw new InvalidOperationException("Query can not be genereate when there is not single table definition");
      }

      // Validates that no WITH expression uses name 'RowNumberData'.
      if (ContainsWith("RowNumberData"))
      {
        throw new InvalidOperationException("Query definition can not contain With section named 'RowNumberData'");
      }

      var retval = new QueryBuilder(SQLValueFormatter);


      // Adds WITH clauses of original query if any exists.
      if (_withDefinitions?.Count > 0)
      {
        foreach (var with in _withDefinitions)
        {
          retval.AddWith(with.Item1, with.Item2);
        }
      }

      // The rewrite below changes order-by entries, columns, WITH definitions and the range, so it
      // works on a clone to leave this builder's own query unchanged.
      var rowNumberOrderQueryBuilder = this.CloneOrDefault<QueryBuilder>();


      // Rowset order by works for original query, but works as a column number for ROW_NUMBER() OVER(ORDER BY ...)
      // This loop converts order by clauses to actual column names.
      for (int i = 0; i < rowNumberOrderQueryBuilder._orderByClauses.Count; i++)
      {
        var orderByClause = rowNumberOrderQueryBuilder._orderByClauses[i];
        if (int.TryParse(orderByClause.FieldName, out int colNum))
        {
          // Column numbers are 1-based, as in SQL ORDER BY; for example, "2" with three selected
          // columns maps to _selectedColumns[1].
          if (colNum < 1 || colNum > rowNumberOrderQueryBuilder._selectedColumns.Count)
          {
            throw new InvalidOperationException($"Invalid column number value:{colNum}");
          }

          // Only the text before the first space is kept, so a selected column written as "Name AS
          // N" orders by "Name". The ROW_NUMBER window cannot refer to a select-list position,
          // which is why numeric order-by entries are rewritten here.
          var columnName1 = rowNumberOrderQueryBuilder._selectedColumns[colNum - 1].Split(' ')[0];
          rowNumberOrderQueryBuilder._orderByClauses[i] = new OrderByClause(columnName1, orderByClause.SortDirection);
        }
      }

      var rowNumberOrderByBuilder = new StringBuilder();
      // The ORDER BY text is captured before the order-by clauses are cleared, because it becomes
      // the OVER(...) argument of ROW_NUMBER.
      rowNumberOrderQueryBuilder.EnsureOrderByStatement(rowNumberOrderByBuilder);

      // The WITH definitions were already copied to retval above. Clearing them here keeps them
      // from appearing a second time inside the RowNumberData definition.
      rowNumberOrderQueryBuilder.ClearWith();
      rowNumberOrderQueryBuilder.ClearSelectedColumns();
      rowNumberOrderQueryBuilder.ClearOrderByClauses();
      // That is reason why we need a clone.
      rowNumberOrderQueryBuilder.RangeClause = RangeClause.Default;

      // Item2 is compared only against null here, so an empty alias is used as the table prefix.
      // FirstSelectedTable treats an empty alias as missing instead.
      var tableName = _selectedTables[0].Item2 ?? _selectedTables[0].Item1;
      rowNumberOrderQueryBuilder.SelectColumns($"{tableName}.{columnName}",
        $"ROW_NUMBER() OVER({rowNumberOrderByBuilder.ToString()}) AS {rowNumberColumn}");

      // Reading Query builds the clone's text now; the result is stored as a plain string.
      retval.AddWith("RowNumberData", rowNumberOrderQueryBuilder.Query);

      retval.SelectColumns(rowNumberColumn);
      retval.SelectFromTable("RowNumberData");
      // The outer query returns only the row number of the record whose column equals key. If no
      // record matches, it returns no rows.
      retval.AddWhere(new WhereClause("RowNumberData", columnName, Comparison.Equals, key,false));

      return retval.Query;
    }

    /// <summary>
    /// Specifies Sql statement source.
    /// </summary>
    public void SelectFromTable(string table, string alias = null)
    {
      lock (_syncLock)
      {
        _selectedTables.Clear();
        _selectedTables.Add(new Tuple<string, string>(table, alias));
        ClearDeleteStatement();
      }
    }

    /// <summary>
    /// Specifies Sql statement source.
    /// </summary>
    public void SelectFromTables(params string[] tables)
    {
      lock (_syncLock)
      {
        _selectedTables.Clear();

        if (!tables.IsNullOrEmpty())
        {
          _selectedTables.AddRange(tables.Select(t => new Tuple<string, string>(t, null)));
        }

        ClearDeleteStatement();
      }
    }

    /// <summary>
    /// Specifies Sql statement source.
    /// </summary>
    public void SelectFromTables(params Tuple<string, string>[] tables)
    {
      lock (_syncLock)
      {
        _selectedTables.Clear();

        if (!tables.IsNullOrEmpty())
        {
          _selectedTables.AddRange(tables);
        }

        ClearDeleteStatement();
      }
    }

    /// <summary>
    /// Specifies inner select to be used as column select.
    /// </summary>
    public void SelectFromColumnSelect(string selectStatement, string selectAlias)
    {
      lock (_syncLock)
      {
        if (!_innerColumnSelects.Select(s => s.Item2).Contains(selectAlias))
        {
          _innerColumnSelects.Add(new Tuple<string, string>(selectStatement, selectAlias));
        }

        ClearDeleteStatement();
      }
    }

    /// <summary>
    /// Specifies inner select.
    /// </summary>
    public void SelectFromSelect(QueryBuilder queryBuilder, string selectAlias)
    {
      lock (_syncLock)
      {
        // A repeated alias is silently ignored, even when its select statement differs.
        if (!_innerSelects.Select(s => s.Item2).Contains(selectAlias))
        {
          // Same hoisting of WITH definitions as in AddApply. The inner query text is captured
          // only after they are cleared, so the text has no WITH prefix.
          foreach (var kvp in queryBuilder._withDefinitions)
          {
            if (!this.ContainsWith(kvp.Item1))
            {
              this.AddWith(kvp.Item1, kvp.Item2);
            }
          }

          queryBuilder.ClearWith();

          // The inner query is stored as text at this moment. Later changes to queryBuilder do not
          // reach this query.
          _innerSelects.Add(new Tuple<string, string>(queryBuilder.Query, selectAlias));

        }
      }
    }

    /// <summary>
    /// Defines a delete statement.
    /// </summary>
    /// <remarks>
    /// Use QueryBuilder.Query property to obtain SQL for delete statement. 
    /// </remarks>
    public void DeleteFromTable(string table)
    {
      lock (_syncLock)
      {
        _deleteStatement = new DeleteStatement(table);
        ClearSelectedColumns();
        ClearSelectedTables();
        InvalidateQuery();
      }
    }

    /// <summary>
    /// Makes a union query.
    /// </summary>
    public void Union(bool all, params string[] expressions)
    {
      lock (_syncLock)
      {
        // At least two expressions are required for a UNION.
        if (expressions.IsNull() || expressions.Count() <= 1)
        {
          throw new InvalidOperationException(
            "UNION statement has to be defined by at least two expressions");
        }

        var collection = new StringCollection();
        collection.AddRange(expressions);
        _union = Tuple.Create(collection, all);

        ClearSelectedColumns();
        ClearSelectedTables();

        InvalidateQuery();
      }
    }

    /// <summary>
    /// Adds join clauses.
    /// </summary>
    public void AddJoin(IJoinClause joinClause)
    {
      lock (_syncLock)
      {
        // Silently ignores a repeated join clause.
        if (_joins.Contains(joinClause))
        {
          return;
        }

        // A join is keyed by its alias, or by its query text when there is no alias. Two different
        // join clauses with the same key throw instead of being ignored.
        string table = !joinClause.Alias.IsNullOrEmpty() ? joinClause.Alias : joinClause.Query;

        if (ContainsJoin(table))
        {
          throw new InvalidOperationException(string.Format("Query builder already defines join for {0} table, but with different conditions", table));
        }

        // Gets WITH expressions of nested queries
        if (joinClause is JoinQueryClause)
        {
          JoinQueryClause jqc = joinClause as JoinQueryClause;

          foreach (Tuple<string, string> kvp in jqc.QueryBuilder.WithDefinitions)
          {
            if (!this.ContainsWith(kvp.Item1))
            {
              this.AddWith(kvp.Item1, kvp.Item2);
            }
          }

          // This mutates the joined builder in the same way AddApply does.
          jqc.QueryBuilder.ClearWith();
        }

        _joins.Add(joinClause);
      }
    }

    /// <summary>
    /// Specifies where statement.
    /// </summary>
    public void AddWhere(WhereClause whereClause)
    {
      lock (_syncLock)
      {
        _where.Add(whereClause);
      }
    }

    /// <summary>
    /// Specifies where statement.
    /// </summary>
    public void AddWhere(WhereStatement whereStatement)
    {
      lock (_syncLock)
      {
        _where.Children.Add(whereStatement);
      }
    }

    /// <summary>
    /// Specifies group by columns.
    /// </summary>
    public void AddGroupBy(string field)
    {
      lock (_syncLock)
      {
        _groupByColumns.Add(field);
      }
    }

    /// <summary>
    /// Specifies group by columns.
    /// </summary>
    public void AddGroupBy(params string[] fields)
    {
      lock (_syncLock)
      {
        _groupByColumns.AddRange(fields);
      }
    }

    /// <summary>
    /// Specifies PIVOT/UNPIVOT statement.
    /// </summary>
    public void SetPivot(bool pivot, string aggregateExpression, string forColumn, params string[] columnNames)
    {
      lock (_syncLock)
      {
        ValidationHelper.ValidateNonNullOrEmptyArgument(aggregateExpression, nameof(aggregateExpression));
        ValidationHelper.ValidateNonNullOrEmptyArgument(forColumn, nameof(forColumn));
        ValidationHelper.ValidateNonNullOrEmptyArgument(columnNames, nameof(columnNames));

        _pivot = pivot;
        _pivotAggregateExpression = aggregateExpression;
        _pivotForColumn = forColumn;
        _pivotColumnNames = columnNames;
      }
    }

    /// <summary>
    /// Specifies order by columns.
    /// </summary>
    /// <param name="orderByClause"></param>
    public void SetOrderBy(OrderByClause orderByClause)
    {
      SetOrderByClauses(orderByClause.ToEnumerable());
    }

    /// <summary>
    /// Specifies order by columns.
    /// </summary>
    /// <param name="orderByClauses"></param>
    public void SetOrderBy(params OrderByClause[] orderByClauses)
    {
      SetOrderByClauses(orderByClauses);
    }

    private void SetOrderByClauses(IEnumerable<OrderByClause> orderByClauses)
    {
      lock (_syncLock)
      {
        if (!Sortable)
        {
          throw new InvalidOperationException("Order by definitions are not allowed.");
        }

        // The clauses are replaced as a whole rather than appended.
        _orderByClauses.Clear();
        _orderByClauses.AddRange(orderByClauses);
      }
    }

    /// <summary>
    /// Specifies having clause.
    /// </summary>
    public void AddHaving(AggregateFunctions aggregateFunction, string columnName, Comparison comparison, object value, bool processTimePartOfDateTime = false)
    {
      lock (_syncLock)
      {
        _havingClauses.Add(new HavingClause(aggregateFunction, columnName, comparison, value, processTimePartOfDateTime));
      }
    }

    /// <summary>
    /// Specifies WITH statement.
    /// </summary>
    public void AddWith(string expressionName, string expressionDefinition)
    {
      ValidationHelper.ValidateNonNullOrEmptyArgument(expressionName, nameof(expressionName));
      ValidationHelper.ValidateNonNullOrEmptyArgument(expressionDefinition, nameof(expressionDefinition));

      // Duplicate names are not rejected here. Callers check with ContainsWith first when merging
      // definitions.
      _withDefinitions.Add(new Tuple<string, string>(expressionName, expressionDefinition));
    }

    /// <summary>
    /// Checks if with expression already exists.
    /// </summary>
    public bool ContainsWith(string expressionName)
    {
      return this._withDefinitions.Any(x => x.Item1 == expressionName);
    }
    #endregion

    #region Protected methods

    /// <summary>
    /// Ensures cather column statement.
    /// </summary>
    /// <param name="query"></param>
    protected virtual void EnsureApplyStatement(StringBuilder query)
    {
      lock (_syncLock)
      {
        if (!_applies.IsNullOrEmpty())
        {
          foreach (var apply in _applies)
          {
            AppendFormatIndent(query, "\n{0} (", 2, apply.ApplyType.GetStringValue());
            AppendIndent(query, apply.ApplyExpression, 3);
            AppendFormatIndent(query, "\n) AS {0} ", 2, apply.ApplyAlias);
          }
        }
      }
    }

    /// <summary>
    /// Ensures column names.
    /// </summary>
    protected virtual void EnsureColumnNamesStatement(StringBuilder query)
    {
      lock (_syncLock)
      {
        var columns = new StringBuilder();

        //  insert selected columns
        if (!_selectedColumns.IsNullOrEmpty())
        {
          foreach (var column in _selectedColumns)
          {
            columns.AppendFormat("\n{0},", column);
          }

          //  insert inner select columns
          if (!_innerColumnSelects.IsNullOrEmpty())
          {
            foreach (var column in _innerColumnSelects)
            {
              columns.AppendFormat("\n({0}) AS {1},", column.Item1, column.Item2);
            }
          }

          // The trailing comma is removed only when something was appended. The first branch
          // always appended selected columns, so this test always passes there.
          if (!_selectedColumns.IsNullOrEmpty() || !_innerColumnSelects.IsNullOrEmpty())
          {
            // This removes the comma that follows the last column or column select.
            columns.Length--;  // removes last comma.
          }

          columns.Append(" ");
        }
        else if (!_innerColumnSelects.IsNullOrEmpty())
        {
          foreach (var column in _innerColumnSelects)
          {
            columns.AppendFormat("\n({0}) AS {1},", column.Item1, column.Item2);
          }

          if (!_innerColumnSelects.IsNullOrEmpty())
          {
            columns.Length--;  // removes last comma.
          }

          columns.Append(" ");
        }
        else
        {
          // With no columns and no column selects, every column is selected.
          columns.Append("\n*");
        }

        Indent(columns, 1);
        query.Append(columns.ToString());
      }
    }

    /// <summary>
    /// Ensures distinct statement.
    /// </summary>
    protected virtual void EnsureDistinctStatement(StringBuilder query)
    {
      lock (_syncLock)
      {
        if (Distinct)
        {
          query.Append("DISTINCT ");
        }
      }
    }

    /// <summary>
    /// Ensures group by statement.
    /// </summary>
    protected virtual void EnsureGroupByStatement(StringBuilder query)
    {
      lock (_syncLock)
      {
        if (!_groupByColumns.IsNullOrEmpty())
        {
          query.Append("\nGROUP BY ");

          foreach (string item in _groupByColumns)
          {
            query.AppendFormat("{0},", item);
          }

          if (_groupByColumns.Count > 0)
          {
            query.Length--;   // removes last comma.
          }

          query.Append(" ");
        }
      }
    }

    /// <summary>
    /// Ensures join statement.
    /// </summary>
    protected virtual void EnsureJoinStatement(StringBuilder query)
    {
      lock (_syncLock)
      {
        if (!_joins.IsNullOrEmpty())
        {
          foreach (var join in _joins)
          {
            var totalStart = query.Length;

            query.AppendFormat("\n{0} {1}", join.Type.GetStringValue(), join.Query);

            if (!join.Alias.IsNullOrEmpty())
            {
              query.AppendFormat(" AS {0}", join.Alias);
            }

            var onStart = query.Length;
            query.Append(" ON ");
            //Use whereclause for the join 
            join.WhereStatement.AppendWhereStatement(query, _sqlValueFormatter);

            query.Append(" ");
            Indent(query, onStart, query.Length - onStart, 1);

            Indent(query, totalStart, query.Length - totalStart, 2);
          }
        }
      }
    }

    public virtual void EnsureOrderByStatement(StringBuilder query)
    {
      lock (_syncLock)
      {
        if (!_orderByClauses.IsNullOrEmpty())
        {
          query.Append("\nORDER BY ");

          foreach (OrderByClause orderByItem in _orderByClauses)
          {
            if (orderByItem.SortDirection == OrderDirection.Ascending)
            {
              query.AppendFormat("{0} ASC,", orderByItem.FieldName);
            }
            else
            {
              query.AppendFormat("{0} DESC,", orderByItem.FieldName);
            }
          }

          // The loop ran at least once, so the last character is always a comma.
          query.Length--;  // removes last comma.
          query.Append(" ");
        }
      }
    }

    /// <summary>
    /// Ensures pivot statement.
    /// </summary>
    protected virtual void EnsurePivotStatement(StringBuilder query)
    {
      if (_pivotAggregateExpression.IsNullOrEmpty() || _pivotColumnNames.IsNullOrEmpty() || _pivotForColumn.IsNullOrEmpty())
      {
        return;
      }

      string columnsNames = string.Empty;
      foreach (string columnName in _pivotColumnNames)
      {
        columnsNames += $"[{columnName}],";
      }

      columnsNames = columnsNames.TrimEnd(',');

      // The whole SELECT built so far becomes a derived table. Because of this, pivot must run
      // after ORDER BY and HAVING have been appended and before WITH is prepended.
      string innerQuery = query.ToString();
      query.Clear();
      query.AppendFormat("SELECT * FROM ({0}) as query {1}({2} FOR {3} IN ({4})) AS pvt", innerQuery,
        _pivot ? "PIVOT" : "UNPIVOT", _pivotAggregateExpression, _pivotForColumn, columnsNames);
    }

    /// <summary>
    /// Ensures table names.
    /// </summary>
    protected virtual void EnsureTableNamesStatement(StringBuilder query)
    {
      lock (_syncLock)
      {
        // Table selection is not obligatory.
        if (!_selectedTables.IsNullOrEmpty())
        {
          query.Append("\nFROM ");

          foreach (Tuple<string, string> fromItem in _selectedTables)
          {
            if (fromItem.Item2.IsNullOrEmpty())
            {
              AppendFormatIndent(query, "\n{0},", 1, fromItem.Item1);
            }
            else
            {
              AppendFormatIndent(query, "\n{0} AS {1},", 1, fromItem.Item1, fromItem.Item2);
            }
          }

          foreach (Tuple<string, string> selectItem in _innerSelects)
          {
            AppendFormatIndent(query, "\n({0}) AS {1},", 1, selectItem.Item1, selectItem.Item2);
          }

          if (!_selectedTables.IsNullOrEmpty() || !_innerSelects.IsNullOrEmpty())
          {
            // Inner selects are listed in FROM after the tables, separated by commas.
            query.Length--;  // removes last comma.
          }

          query.Append(" ");
        }
        else if (!_innerSelects.IsNullOrEmpty())
        {
          query.Append("\nFROM ");

          foreach (Tuple<string, string> selectItem in _innerSelects)
          {
            AppendFormatIndent(query, "\n({0}) AS {1},", 1, selectItem.Item1, selectItem.Item2);
          }

          if (_innerSelects.Count > 0)
          {
            query.Length--;  // removes last comma.
          }

          query.Append(" ");
        }
      }
    }

    /// <summary>
    /// Ensures range statement.
    /// </summary>
    protected virtual void EnsureRangeStatement(StringBuilder query, bool begining)
    {
      lock (_syncLock)
      {
        if (begining)
        {
          // TOP is used only without an offset; any offset is emitted as OFFSET/FETCH at the end
          // of the query instead.
          bool useTop = RangeClause.Offset <= 0 && RangeClause.Quantity > 0;

          // int.MaxValue for records, and 100 or more for percent, mean "no limit", so no TOP is
          // written for them.
          useTop &= RangeClause.Unit == TopUnit.Records ?
            RangeClause.Quantity < int.MaxValue : RangeClause.Quantity < 100;

          if (useTop)
          {
            query.AppendFormat("TOP {0}", RangeClause.Quantity);

            if (RangeClause.Unit == TopUnit.Percent)
            {
              query.Append(" PERCENT");
            }

            query.Append(" ");
          }
        }
        else
        {
          // OFFSET ... FETCH requires an ORDER BY in T-SQL. Nothing here checks for one, so a
          // positive offset without order-by clauses yields SQL that SQL Server rejects.
          if (RangeClause.Quantity > 0 && RangeClause.Quantity < int.MaxValue)
          {
            // Offset and OFFSET FETCH need to be done at the end of the TSQL

            // http://msdn.microsoft.com/en-us/library/ms188385.aspx
            if (RangeClause.Offset > 0)
            {
              query.AppendFormat(" OFFSET {0} ROWS ", RangeClause.Offset);

              // This condition is already ensured by the outer check, so FETCH is always written
              // when OFFSET is.
              if (RangeClause.Quantity > 0 && RangeClause.Quantity < int.MaxValue)
              {
                query.AppendFormat(" FETCH NEXT {0} ROWS ONLY ", RangeClause.Quantity);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Ensures where statement.
    /// </summary>
    protected virtual void EnsureWhereStatement(StringBuilder query)
    {
      lock (_syncLock)
      {
        // A WHERE clause is written when the statement has its own clauses or nested child
        // statements.
        if ((!_where.IsNullOrEmpty()) || (_where.HasChildren()))
        {
          query.Append("\nWHERE ");

          int start = query.Length;
          _where.AppendWhereStatement(query, _sqlValueFormatter);

          Indent(query, start, query.Length - start, 1);
        }
      }
    }

    /// <summary>
    /// Ensures delete statement.
    /// </summary>
    protected virtual void EnsureDeleteStatement(StringBuilder query)
    {
      lock (_syncLock)
      {
        if (_deleteStatement != null)
        {
          query.Append("DELETE FROM ");
          query.Append(_deleteStatement.TableName);
        }
      }
    }

    /// <summary>
    /// Ensures having statement.
    /// </summary>
    protected virtual void EnsureHavingStatement(StringBuilder query)
    {
      lock (_syncLock)
      {
        if (!_havingClauses.IsNullOrEmpty())
        {
          query.Append("\nHAVING ");

          foreach (HavingClause havingItem in _havingClauses)
          {
            query.AppendFormat("{0}({1}) {2} {3} AND ",
              havingItem.AggregateFunction.ToString().ToUpper(),
              havingItem.ColumnName,
              havingItem.Comparison.GetStringValue(),
              _sqlValueFormatter.ToString(havingItem.Value, havingItem.ProcessTimePartOfDateTime));
          }

          if (_havingClauses.Count > 0)
          {
            query.Length -= " AND ".Length;  // removes last AND.
          }

          query.Append(" ");
        }
      }
    }

    /// <summary>
    /// Ensures with statement.
    /// </summary>
    protected virtual void EnsureWithStatement(StringBuilder query)
    {
      lock (_syncLock)
      {
        if (!_withDefinitions.IsNullOrEmpty())
        {
          string header = string.Empty;

          foreach (var item in _withDefinitions)
          {
            header += $"{item.Item1} AS ({item.Item2}\n),";
          }

          header = header.TrimEnd(',');

          header += " ";

          // WITH is inserted at the very beginning, so this step must run after everything else
          // has been appended, including the pivot wrapping.
          query.Insert(0, $"WITH {header} ");
        }
      }
    }

    /// <summary>
    /// Does actual query building.
    /// </summary>
    protected virtual void DoBuildQuery(StringBuilder query)
    {
      lock (_syncLock)
      {
        // A delete statement takes precedence over a union and over a select. Only the WHERE
        // clause is combined with it.
        if (_deleteStatement != null)
        {
          EnsureDeleteStatement(query);
          EnsureWhereStatement(query);
        }
        else if (_union != null)
        {
          string unionStatement = _union.Item2 ? "UNION ALL" : "UNION";

          for (int i = 0; i < _union.Item1.Count; i++)
          {
            // Expressions are joined by UNION or UNION ALL. For example, ["A", "B"] with all =
            // true becomes "A UNION ALL B ".
            if (i == _union.Item1.Count - 1)
            {
              query.AppendFormat("{0} ", _union.Item1[i]);
            }
            else
            {
              query.AppendFormat("{0} {1} ", _union.Item1[i], unionStatement);
            }
          }

          // For unions, the WITH header is prepended in front of the whole union chain.
          EnsureWithStatement(query);
        }
        else
        {
          // The order of these calls is the order of the SQL clauses in the text: TOP must follow
          // SELECT/DISTINCT, and OFFSET/FETCH must come last, after the WITH prefix has been
          // inserted.
          query.Append("\nSELECT ");
          EnsureDistinctStatement(query);
          EnsureRangeStatement(query, true);
          EnsureColumnNamesStatement(query);
          EnsureTableNamesStatement(query);
          EnsureJoinStatement(query);
          EnsureApplyStatement(query);
          EnsureWhereStatement(query);
          EnsureGroupByStatement(query);
          // HAVING is appended before ORDER BY, following the T-SQL clause order.
          EnsureHavingStatement(query);
          EnsureOrderByStatement(query);
          EnsurePivotStatement(query);
          EnsureWithStatement(query);
          EnsureRangeStatement(query, false);
        }
      }
    }

    /// <summary>
    /// Only JoinClause is matched here, not IJoinClause or JoinQueryClause; any unlisted type
    /// throws.
    /// </summary>
    public int ClausesCount<T>()
    {
      Type type = typeof (T);

      if (type == typeof (ApplyClause))
      {
        return _applies.Count;
      }
      if (type == typeof (JoinClause))
      {
        return _joins.Count;
      }
      if (type == typeof (OrderByClause))
      {
        return _orderByClauses.Count;
      }
      if (type == typeof (HavingClause))
      {
        return _havingClauses.Count;
      }

      if (type == typeof (WhereClause))
      {
        return _where.Count;
      }

      throw new NotSupportedException("Unsupported type");
    }

    /// <summary>
    /// Resets apply definitions.
    /// </summary>
    public void ClearApplyStatements()
    {
      lock (_syncLock)
      {
        _applies.Clear();
      }
    }

    /// <summary>
    /// Resets group by clause.
    /// </summary>
    public void ClearGroupByColumns()
    {
      lock (_syncLock)
      {
        _groupByColumns.Clear();
      }
    }

    /// <summary>
    /// Resets joins.
    /// </summary>
    public void ClearJoinStatements()
    {
      lock (_syncLock)
      {
        _joins.Clear();
      }
    }

    /// <summary>
    /// Resets order by clauses.
    /// </summary>
    public void ClearOrderByClauses()
    {
      lock (_syncLock)
      {
        _orderByClauses.Clear();
      }
    }

    /// <summary>
    /// Resets selected columns.
    /// </summary>
    public void ClearSelectedColumns()
    {
      lock (_syncLock)
      {
        _selectedColumns.Clear();
        _innerColumnSelects.Clear();
      }
    }

    /// <summary>
    /// Clears certain columns from selected columns.
    /// </summary>
    public void ClearSelectedColumns(params string[] columns)
    {
      lock (_syncLock)
      {
        _selectedColumns.Remove(columns);
      }
    }

    /// <summary>
    /// Resets selected tables.
    /// </summary>
    public void ClearSelectedTables()
    {
      lock (_syncLock)
      {
        _selectedTables.Clear();
        _innerSelects.Clear();
      }
    }

    /// <summary>
    /// Resets where statements.
    /// </summary>
    public void ClearWhereStatement()
    {
      lock (_syncLock)
      {
        _where.Clear();
        _where.Children.Clear();
      }
    }

    /// <summary>
    /// Clears delete statement definition.
    /// </summary>
    public void ClearDeleteStatement()
    {
      lock (_syncLock)
      {
        // The query is rebuilt only if a delete statement was actually defined.
        if (_deleteStatement != null)
        {
          InvalidateQuery();
        }

        _deleteStatement = null;
      }
    }

    /// <summary>
    /// Clears having clauses.
    /// </summary>
    public void ClearHavingClauses()
    {
      lock (_syncLock)
      {
        // _havingClauses is created in Init, so this test is always true and any call invalidates
        // the query.
        if (_havingClauses != null)
        {
          InvalidateQuery();
        }

        _havingClauses.Clear();
      }
    }

    /// <summary>
    /// Clears with expressions.
    /// </summary>
    public void ClearWith()
    {
      lock (_syncLock)
      {
        // As with having clauses, this always invalidates the query, because the list is created
        // in Init.
        if (_withDefinitions != null)
        {
          InvalidateQuery();
        }

        _withDefinitions.Clear();
      }
    }

    /// <summary>
    /// Gets if the Apply clause already exists in the query
    /// </summary>
    public bool ContainsApply(string applyAlias)
    {
      lock (_syncLock)
      {
        return _applies.Any(a => a.ApplyAlias == applyAlias);
      }
    }

    /// <summary>
    /// Gets if specified column is already added to query.
    /// </summary>
    public bool ContainsColumn(string columnName)
    {
      lock (_syncLock)
      {
        return _selectedColumns.Any(c => c == columnName);
      }
    }

    /// <summary>
    /// Gets if the join statement already exists in the query
    /// </summary>
    public bool ContainsJoin(string table)
    {
      lock (_syncLock)
      {
        // A join matches when either its alias or its query text equals the given name.
        return JoinClauses.Any(j => j.Alias == table || j.Query == table);
      }

    }
    #endregion

    #region Properties

    /// <summary>
    /// The syncronization lock. Use it to lock the object for the derived classes.
    /// </summary>
    protected object SyncLock => _syncLock;

    /// <summary>
    /// Gets query join statements.
    /// </summary>
    protected IEnumerable<IJoinClause> JoinClauses => _joins;

    /// <summary>
    /// Gets query order by statements.
    /// </summary>
    protected IEnumerable<OrderByClause> OrderByClauses => _orderByClauses;

    /// <summary>
    /// Marks query for rebuilding.
    /// </summary>
    protected void InvalidateQuery()
    {
      _needBuildQuery = true;
    }
    #endregion


    #region Overriden methods

    /// <summary>
    /// Hanldes property change.
    /// </summary>
    protected override void DoOnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Any property change, including changes raised by the registered child lists, marks the
      // query for rebuilding on the next read of Query.
      base.DoOnPropertyChanged(e);
      _needBuildQuery = true;
    }

    /// <summary>
    /// Hanldes property change.
    /// </summary>
    protected override void DoOnPropertyChanged(string propertyName,
      object newValue = null, object oldValue = null)
    {
      base.DoOnPropertyChanged(propertyName, newValue, oldValue);

      // Turning sorting off discards existing order-by clauses. SetOrderByClauses then throws
      // while sorting stays off.
      if (propertyName == nameof(Sortable) && !Sortable)
      {
        ClearOrderByClauses();
      }
    }

    /// <summary>
    /// Does actuall cloning.
    /// </summary>
    protected override object DoClone(object context)
    {
      lock (_syncLock)
      {
        // The base clone shares the list instances of this builder. Each list is replaced with its
        // own copy and change tracking is registered again, so edits to the clone do not reach
        // this builder.
        QueryBuilder clone = base.DoClone(context) as QueryBuilder;
        clone._applies = _applies.Clone() as NotifyChangeList<ApplyClause>;
        clone._orderByClauses = _orderByClauses.Clone() as NotifyChangeList<OrderByClause>;
        clone._joins = _joins.Clone() as NotifyChangeList<IJoinClause>;
        clone._where = _where.Clone() as WhereStatement;
        clone._innerSelects = _innerSelects.Clone() as NotifyChangeList<Tuple<string,string>>;
        clone._innerColumnSelects = _innerColumnSelects.Clone() as NotifyChangeList<Tuple<string,string>>;
        clone._groupByColumns = _groupByColumns.Clone() as NotifyChangeList<string>;
        clone._selectedColumns = _selectedColumns.Clone() as NotifyChangeList<string>;
        clone._selectedTables = _selectedTables.Clone() as NotifyChangeList<Tuple<string,string>>;
        // _pivot fields, _deleteStatement and _union are not copied here, so whatever base.DoClone
        // produced for them stays in the clone.
        clone._havingClauses = _havingClauses.CloneOrDefault<NotifyChangeList<HavingClause>>();
        clone._withDefinitions = _withDefinitions.Clone() as NotifyChangeList<Tuple<string, string>>;
        // Without this call the clone's lists would not invalidate its query when they change.
        clone.RegisterSubChanges();

        return clone;
      }
    }
    #endregion

    #region Static methods
    /// <summary>
    /// Indentation hook; leaves the string builder unchanged.
    /// </summary>
    public static void Indent(StringBuilder str, int n = 1)
    {
    }

    /// <summary>
    /// Indentation hook for range [startIndex, startIndex + count]; leaves the string builder unchanged.
    /// </summary>
    public static void Indent(StringBuilder str, int startIndex, int count, int n = 1)
    {
    }


    /// <summary>
    /// Appends query just with new line.
    /// </summary>
    public static void AppendIndent(StringBuilder builder, string str, int n = 1)
    {
      builder.Append(str);
    }

    /// <summary>
    /// Appends query just with new line and format args.
    /// </summary>
    public static void AppendFormatIndent(StringBuilder builder, string str, int n, params object[] args)
    {
      builder.AppendFormat(str, args);
    }
    #endregion

    #region Overrides

    /// <summary>
    /// Creates default SQL value formatter.
    /// </summary>
    protected virtual ISQLValueFormatter CreateDefaultSQLValueFormatter()
    {
      return new SQLValueFormatter(CultureInfoHelper.GetCurrentCulture(ThreadCultureModes.CurrentCulture));
    }
    #endregion

    #region Private methods

    /// <summary>
    /// Registers for changes of child objects.
    /// </summary>
    private void RegisterSubChanges()
    {
      RegisterSubChange(true, _applies, "Applies");
      RegisterSubChanged(true, _orderByClauses, "OrderBy");
      RegisterSubChanged(true, _joins, "Joins");
      RegisterSubChanged(true, _where, "Where");
      RegisterSubChanged(true, _innerSelects, "InnerSelects");
      RegisterSubChanged(true, _innerColumnSelects, "InnerColumnSelects");
      RegisterSubChanged(true, _groupByColumns, "GroupBy");
      RegisterSubChanged(true, _selectedColumns, "SelectedColumns");
      RegisterSubChanged(true, _selectedTables, nameof(SelectedTables));
      RegisterSubChanged(true, _havingClauses, "HavingClauses");
      RegisterSubChanged(true, _withDefinitions, nameof(WithDefinitions));
    }


    /// <summary>
    /// Builds query, if invalidated.
    /// </summary>
    private void BuildQuery()
    {
      lock (_syncLock)
      {
        // The query is built into a new builder each time, so text from an earlier build is never
        // reused.
        _query = new StringBuilder();
        this.DoBuildQuery(_query);
        _needBuildQuery = false;
      }
    }

    /// <summary>
    /// Inits object members.
    /// </summary>
    private void Init()
    {
      // The order-by list is created with the default constructor argument, while every other list
      // gets false.
      _applies = new NotifyChangeList<ApplyClause>(false);
      _selectedColumns = new NotifyChangeList<string>(false);
      _selectedTables = new NotifyChangeList<Tuple<string, string>>(false);
      _orderByClauses = new NotifyChangeList<OrderByClause>();
      _groupByColumns = new NotifyChangeList<string>(false);
      _innerColumnSelects = new NotifyChangeList<Tuple<string, string>>(false);
      _innerSelects = new NotifyChangeList<Tuple<string, string>>(false);
      _where = new WhereStatement(LogicOperator.And);
      _joins = new NotifyChangeList<IJoinClause>(false);
      _havingClauses = new NotifyChangeList<HavingClause>(false);
      _withDefinitions = new NotifyChangeList<Tuple<string, string>>(false);

      // Registration ties each list's changes to property-change notification, which marks the
      // query for rebuilding.
      RegisterSubChanges();
    }
    #endregion

  }
}
