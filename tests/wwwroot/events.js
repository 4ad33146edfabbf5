var socket = new WebSocket("ws://" + location.host + "/Echo");
