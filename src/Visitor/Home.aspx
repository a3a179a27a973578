<%@ Page Language="C#" MasterPageFile="~/Visitor/Visitor.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server" />
