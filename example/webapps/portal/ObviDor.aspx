<%@ Page Language="C#" %>
<%@ Register TagPrefix="obvidor" Namespace="Microsoft.ObviDor" Assembly="Microsoft.ObviDor" %>
<%@ Register TagPrefix="cqp" Namespace="Microsoft.ObviDor.ContentQueryProviders" Assembly="Microsoft.ObviDor" %>
<%@ Register TagPrefix="cqfs" Namespace="Microsoft.ObviDor.ContentQueryFilterSort" Assembly="Microsoft.ObviDor" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebPartPages" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%-- Example page of the web application: 002's content query parts over the site's "Catalog" list
     (Title, Category, Price) with the "Categories" list's titles as filter values, placed as SharePoint's
     web part page would: filter, sort and reset links over "Results"; "Paged", paged by its qualifier "p"
     with a {skip} placeholder; "Provided", whose query comes from the logical provider joining the
     query string provider (?cat) and the current user provider; the carousel, whose query comes from
     the query string user provider (?uid). The connections are made as the web part manager would; the
     tool pane edits a part (?ToolPaneView=2&MSOTlPn_SelectedWpId=<part id>). --%>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        Logical.GetLeftClause(Category.GetCAMLClause());
        Logical.GetRightClause(Mine.GetCAMLClause());
        Provided.GetContentQueryFromProvider(Logical.GetCAMLQuery());
        Carousel.GetContentQueryFromProvider(ByUser.GetCAMLQuery());
    }
</script>
<html>
<head runat="server">
    <title>Catalog</title>
    <SharePoint:DelegateControl runat="server" ControlId="AdditionalPageHead" AllowMultipleControls="true" />
</head>
<body>
    <form id="aspnetForm" runat="server">
        <h1>Catalog</h1>
        <SharePoint:WebPartZone ID="Zone" runat="server">
            <cqfs:ISContentQueryFilter ID="Filter" runat="server" FilterSortParam="Category|Categories|Category|Eq|Text" />
            <cqfs:ISContentQuerySort ID="Sort" runat="server" FilterSortParam="Title|Title|true;Price|Price|false" />
            <cqfs:ISContentQueryCleaner ID="Reset" runat="server" CleanType="All" />
            <obvidor:CBQQueryOverride ID="Results" runat="server" ListsOverride="<Lists ServerTemplate='100' />" CommonViewFields="Category,Text;Price,Number"
                QueryOverride="<OrderBy><FieldRef Name='Title' /></OrderBy>" />
            <obvidor:CBQQueryOverride ID="Paged" runat="server" ListsOverride="<Lists ServerTemplate='100' />" CommonViewFields="Category,Text;Price,Number"
                CBQOQualifier="p" enablePaging="True" customPageSize="2" useQueryString="true"
                QueryOverride="<Where><Neq><FieldRef Name='Category' /><Value Type='Text'>{skip}</Value></Neq></Where><OrderBy><FieldRef Name='Title' /></OrderBy>" />
            <cqp:ISQueryStringCQP ID="Category" runat="server" FieldName="Category" FieldType="Text" ParamKey="cat" ClausePredicate="Eq" />
            <cqp:ISCurrentUserCQP ID="Mine" runat="server" />
            <cqp:ISLogicalCQP ID="Logical" runat="server" Operation="AND" ShowClause="true"
                CamlTemplate="<Where>$CLAUSE$</Where><OrderBy><FieldRef Name='Title' /></OrderBy>" />
            <obvidor:CBQQueryOverride ID="Provided" runat="server" ListsOverride="<Lists ServerTemplate='100' />" CommonViewFields="Category,Text;Price,Number" />
            <cqp:ISQueryStringUserCQP ID="ByUser" runat="server" FieldName="Author" ParamKey="uid" CamlTemplate="<Where>$CLAUSE$</Where><OrderBy><FieldRef Name='Title' /></OrderBy>" />
            <obvidor:CarouselCBQQueryOverride ID="Carousel" runat="server" ListsOverride="<Lists ServerTemplate='100' />" CustomViewFieldsOverride="Category,Text" NumSize="2" />
        </SharePoint:WebPartZone>
        <SharePoint:ToolPane ID="ToolPane" runat="server" />
    </form>
</body>
</html>
