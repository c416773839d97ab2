<%@ Application Inherits="Connectivity.WebClient.Application.Global" %>
