/* Stand-in for the Model desktop application that Launcher.exe starts: no window; it prints
   its arguments, then listens on 127.0.0.1:8084, prints each HTTP request line and answers 200 OK. */
#include <stdio.h>
#include <string.h>
#include <unistd.h>
#include <arpa/inet.h>

int main(int argc, char **argv) {
	for (int i = 1; i < argc; i++) printf("%s\n", argv[i]);
	fflush(stdout);
	int server = socket(AF_INET, SOCK_STREAM, 0), on = 1;
	setsockopt(server, SOL_SOCKET, SO_REUSEADDR, &on, sizeof on);
	struct sockaddr_in address = { .sin_family = AF_INET, .sin_port = htons(8084), .sin_addr.s_addr = htonl(INADDR_LOOPBACK) };
	if (bind(server, (struct sockaddr *)&address, sizeof address) || listen(server, 8)) { perror("Model"); return 1; }
	for (;;) {
		int client = accept(server, NULL, NULL);
		char request[4096];
		ssize_t n = recv(client, request, sizeof request - 1, 0);
		if (n > 0) {
			request[n] = 0;
			request[strcspn(request, "\r\n")] = 0;
			printf("%s\n", request);
			fflush(stdout);
			const char *ok = "HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n";
			send(client, ok, strlen(ok), 0);
		}
		close(client);
	}
}
