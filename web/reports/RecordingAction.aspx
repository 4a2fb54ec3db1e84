<%@ Page Language="C#" AutoEventWireup="true" Inherits="reports_RecordingAction" %>

<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server">
    <meta charset="utf-8" />
    <title>Учёт действий</title>
    <style>
        body { font-family: Arial, sans-serif; margin: 20px; }
        .filter div { margin-bottom: 8px; }
        .filter label { display: inline-block; width: 160px; }
        .hidden { display: none; }
        .highlight { background: #ffe066; }
        .button-left { display: flex; align-items: center; gap: 6px; }
        .table { border-collapse: collapse; width: 100%; margin-top: 12px; }
        .table th, .table td { border: 1px solid #ccc; padding: 4px 8px; vertical-align: top; white-space: pre-wrap; }
        .group-row { background: #f3f3f3; }
    </style>
    <script type="text/javascript">
        // Called again by the page after the sub-types list is refilled.
        function initializeSelect2() {
            if (window.jQuery && window.jQuery.fn && window.jQuery.fn.select2) {
                window.jQuery('#ddlSubActionType').select2();
            }
        }

        function toggleRows(selector, button) {
            var rows = document.querySelectorAll(selector);
            var show = button.textContent === '+';
            for (var i = 0; i < rows.length; i++) {
                if (show) rows[i].classList.remove('hidden'); else rows[i].classList.add('hidden');
            }
            button.textContent = show ? '-' : '+';
        }

        document.addEventListener('click', function (e) {
            var b = e.target;
            if (b.classList.contains('toggle-group')) {
                e.preventDefault();
                var date = b.getAttribute('data-date');
                if (b.textContent === '-') {
                    var open = document.querySelectorAll("tr.details-content[data-date='" + date + "'] , tr.details-row[data-date='" + date + "'] .toggle-record");
                    for (var i = 0; i < open.length; i++) {
                        if (open[i].tagName === 'BUTTON') open[i].textContent = '+'; else open[i].classList.add('hidden');
                    }
                }
                toggleRows("tr.details-row[data-date='" + date + "']", b);
            } else if (b.classList.contains('toggle-record')) {
                e.preventDefault();
                toggleRows("tr.details-content[data-record-id='" + b.getAttribute('data-record-id') + "']", b);
            }
        });

        document.addEventListener('DOMContentLoaded', initializeSelect2);
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <div class="filter">
            <div>
                <label for="txtDetail">Поиск в деталях</label>
                <asp:TextBox ID="txtDetail" runat="server" />
            </div>
            <div>
                <label for="dateFrom">Дата с</label>
                <asp:TextBox ID="dateFrom" runat="server" TextMode="Date" />
                <label for="dateTo">по</label>
                <asp:TextBox ID="dateTo" runat="server" TextMode="Date" />
            </div>
            <div>
                <label for="ddlActionType">Тип действия</label>
                <asp:DropDownList ID="ddlActionType" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlActionType_SelectedIndexChanged" />
            </div>
            <div>
                <label for="ddlSubActionType">Подтип</label>
                <asp:ListBox ID="ddlSubActionType" runat="server" SelectionMode="Multiple" Rows="7" />
            </div>
            <div>
                <asp:Button ID="btnClear" runat="server" Text="Сбросить" OnClick="btnClear_Click" />
                <asp:Button ID="btnSubmit" runat="server" Text="Показать" OnClick="btnSubmit_Click" />
            </div>
        </div>
        <div class="summary">
            <asp:Literal ID="litSummary" runat="server" />
        </div>
        <div class="details">
            <asp:Literal ID="litSelectedData" runat="server" />
        </div>
    </form>
</body>
</html>
