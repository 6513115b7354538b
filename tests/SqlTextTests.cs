using System.Collections.Generic;
using Jalmevik.Forest;
using Xunit;

// The SQL text helpers of base_function.
public class SqlTextTests
{
    [Fact]
    public void AddWhereFindsTheOuterClause()
    {
        Assert.Equal("select a from t where  ( x=1 ) ", base_function.gf_add_where("select a from t", "x=1"));
        Assert.Equal("select a from t", base_function.gf_add_where(" select a from t ", " "));
        Assert.Equal("select a from t  where  ( x=1  )  and (  b=2 ) ", base_function.gf_add_where("select a from t where b=2", "and x=1 and"));
        Assert.Equal("select a from t  where  ( x=1 )  and (  b=1 or c=2  ) limit 5", base_function.gf_add_where("select a from t where b=1 or c=2 limit 5", "x=1"));
        Assert.Equal("select a from (select a from u where c=1) v where  ( x=1 ) ",
            base_function.gf_add_where("select a from (select a from u where c=1) v", "x=1"));
        Assert.Equal("select a, sum(q) from t  where  ( x=1 ) group by a", base_function.gf_add_where("select a, sum(q) from t group by a", "x=1"));
        Assert.Equal("select a from (select a from u group by a) v  where  ( x=1 ) group by a",
            base_function.gf_add_where("select a from (select a from u group by a) v group by a", "x=1"));
        Assert.Equal("select a from t  where  ( x=1 ) order by a", base_function.gf_add_where("select a from t order  by a", "x=1"));
        Assert.Equal("select a from (select a from u order by a) v  where  ( x=1 ) order by a",
            base_function.gf_add_where("select a from (select a from u order by a) v order by a", "x=1"));

        Assert.Equal("select a from t1 where  ( x=1 ) \r\nunion\r\nselect a from t2  where  ( x=1 )  and (  b=1 ) ",
            base_function.gf_add_where("select a from t1 union select a from t2 where b=1", "x=1"));
        Assert.Equal("select a from t1 \r\nunion all\r\nselect a from t2 where  ( x=1 ) ",
            base_function.gf_add_where_union("select a from t1 union all select a from t2", "x=1", 2));
        Assert.Equal("select a from t1 where  ( x=1 ) ", base_function.gf_add_where_union("select a from t1", "x=1", 1));
    }

    [Fact]
    public void TablesDegreesAndQuotes()
    {
        Assert.Equal("goods", base_function.gf_get_sqltable("select * from Goods order by id"));
        Assert.Equal("a", base_function.gf_get_sqltable("select a.x from goods a, stock b where a.id = b.id"));
        Assert.Equal("", base_function.gf_get_sqltable("select 1"));
        var tables = new List<string>();
        Assert.Equal(2, base_function.uf_get_sqltable("select * from goods g, stock where g.id = stock.id group by g.id", ref tables));
        Assert.Equal(new[] { "g", "stock" }, tables);
        tables.Clear();
        Assert.Equal(0, base_function.uf_get_sqltable("select 1", ref tables));

        Assert.Equal(2, base_function.gf_posdegree("ABab", "ab"));
        Assert.Equal(0, base_function.gf_posdegree("", "a"));
        Assert.Equal(new[] { ",,", ",", ",,," }, base_function.gf_secdegree("a,,b,c,,,d", ","));
        Assert.Empty(base_function.gf_secdegree("abc", ","));
        Assert.Equal("O''Hara", base_function.EQ("O'Hara"));
    }
}
