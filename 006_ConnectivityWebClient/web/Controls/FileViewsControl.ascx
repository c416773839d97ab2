<%@ Control Language="C#" Inherits="Connectivity.WebClient.Application.FileViewsControl" %>
