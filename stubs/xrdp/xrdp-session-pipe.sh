#!/bin/bash
# Plain stand-in for xrdp's session-info pipe writer: creates the FIFO that the agent's
# MonitorRdpLinux reads, keeps it open for writing and writes each line read from stdin to it, e.g.
#   ++ started session: UserName alice, Pid 4242, ClientBuild 33123
# (started|reconnected|disconnected|terminated).
PIPE=/tmp/.xrdp/session_info_pipe
mkdir -p "$(dirname "$PIPE")"
[ -p "$PIPE" ] || mkfifo "$PIPE"
exec 3<>"$PIPE"
while IFS= read -r line; do
    printf '%s\n' "$line" >&3
done
