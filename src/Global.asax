<%@ Application Inherits="Parametrizacao.Global" Language="C#" %>
